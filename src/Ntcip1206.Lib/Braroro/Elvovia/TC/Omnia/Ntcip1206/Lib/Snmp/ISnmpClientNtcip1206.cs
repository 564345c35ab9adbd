/*
 * Declares the operations this client adds to ISnmpClient: typed table reads, listing files to
 * download, marking a file downloaded, and reading a study's type and two counts.
 */
using System.Collections.Generic;
using Braroro.Elvovia.TC.Libs.Abstractions.SnmpClient;
using Braroro.Elvovia.TC.Omnia.Ntcip1206.Lib.Data;
using Braroro.Elvovia.TC.Omnia.Ntcip1206.Lib.Snmp.Model;

namespace Braroro.Elvovia.TC.Omnia.Ntcip1206.Lib.Snmp
{
    public interface ISnmpClientNtcip1206 : ISnmpClient
    {
        List<BasicFileInfo> GetFilesToBeDownloaded(bool fromFirst = true);

        List<T> GetTable<T>() where T : BaseTable;

        /// <summary>
        /// T must derive from BaseTable; this overload also takes a row count and zero or more
        /// property names.
        /// </summary>
        List<T> GetTable<T>(int numRows, params string[] propertiesToGet) where T : BaseTable;

        bool? SetFileDownloaded(string key, int downloadedFlag);

        StudyType GetStudyType(int studyNum);

        int GetDcmFDSTCurNumRows();

        int GetNumArrays();
    }
}
