using Braroro.Elvovia.TC.Omnia.Ntcip1206.Lib.Data;
using Braroro.Elvovia.TC.Omnia.Ntcip1206.Lib.Snmp.Model;
using Braroro.Elvovia.TC.Libs.Abstractions.SnmpClient;
using System;
using System.Collections.Generic;

namespace Braroro.Elvovia.TC.Omnia.Ntcip1206.Lib.Abstractions.Snmp {
 
  /// <summary>
  /// Interface for the Ntcip1206 snmp client.
  /// </summary>
  /// <seealso cref="Braroro.Elvovia.TC.Libs.Abstractions.SnmpClient.ISnmpClient" />
  public interface ISnmpClientNtcip1206 : ISnmpClient {

    /// <summary>
    /// Gets the files to be downloaded.
    /// </summary>
    /// <param name="configuration">The configuration.</param>
    /// <param name="fromFirst">if set to <c>true</c> [from first].</param>
    /// <returns>
    /// Information on the future files to be downloaded.
    /// </returns>
    List<BasicFileInfo> GetFilesToBeDownloaded(ISnmpClientConfiguration configuration, bool fromFirst = true);

    /// <summary>
    /// Gets the table.
    /// </summary>
    /// <param name="configuration">The configuration.</param>
    /// <param name="type">The type.</param>
    /// <returns>
    /// BaseTable.
    /// </returns>
    List<BaseTable> GetTable(ISnmpClientConfiguration configuration, Type type);

    /// <summary>
    /// Gets the table.
    /// </summary>
    /// <param name="configuration">The configuration.</param>
    /// <param name="type">The type.</param>
    /// <param name="numRows">The number rows.</param>
    /// <param name="propertiesToGet">The properties to get.</param>
    /// <returns>
    /// BaseTable.
    /// </returns>
    List<BaseTable> GetTable(ISnmpClientConfiguration configuration, Type type, int numRows, string[] propertiesToGet);

    /// <summary>
    /// Sets the file downloaded.
    /// </summary>
    /// <param name="configuration">The configuration.</param>
    /// <param name="key">The key.</param>
    /// <param name="downloadedFlag">The downloaded flag.</param>
    /// <returns>bool.</returns>
    bool? SetFileDownloaded(ISnmpClientConfiguration configuration, string key, int downloadedFlag);

    /// <summary>
    /// Gets the type of the study.
    /// </summary>
    /// <param name="configuration">The configuration.</param>
    /// <param name="studyNum">The study number.</param>
    /// <returns>The study type.</returns>
    int GetStudyType(ISnmpClientConfiguration configuration, int studyNum);

    /// <summary>
    /// Gets a value indicating the number of stored or future files.
    /// </summary>
    /// <param name="configuration">The configuration.</param>
    /// <value>
    /// The dcm file directory structure current table number rows.
    /// </value>
    int GetDcmFDSTCurNumRows(ISnmpClientConfiguration configuration);

    /// <summary>
    /// Gets the number arrays.
    /// </summary>
    /// <param name="configuration">The configuration.</param>
    /// <returns>The number of array defined on the device.</returns>
    int GetNumArrays(ISnmpClientConfiguration configuration);

    /// <summary>
    /// Gets the binned filter configuration.
    /// </summary>
    /// <param name="configuration">The configuration.</param>
    /// <returns>The classes configuration.</returns>
    IEnumerable<DcmBinnedFilterDefTable> GetBinnedFilterConfiguration(ISnmpClientConfiguration configuration);
  }
}
