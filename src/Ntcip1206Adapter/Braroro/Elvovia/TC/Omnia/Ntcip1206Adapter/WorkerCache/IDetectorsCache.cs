/*
 * Declares the lookups a detector cache provides over Asset records: detection units and detectors
 * by external id, numeric id, UID or code. It also gives mappings that pair each NTCIP 1206
 * detection unit with its FTP connection, its SNMP client settings and its detectors. The Load
 * methods return dictionaries keyed by string or by numeric id.
 */
using Braroro.Elvovia.Libs.Net.Ftp;
using Braroro.Elvovia.TC.Libs.Abstractions.SnmpClient;
using Braroro.Elvovia.TC.Libs.DataModels;
using System.Collections.Generic;

namespace Braroro.Elvovia.TC.Omnia.Ntcip1206Adapter.WorkerCache
{
    public interface IDetectorsCache
    {
        //Get detection units
        (string, Asset)[] GetDetectorUnits();
        (string, Asset)[] GetDetectionUnits();
        Asset GetDetectionUnitByExternalId(string externalId);
        Asset GetDetectorUnitById(int Id);
        Asset GetDetectorUnit(string id);

        //get NTCIP 1206 detection units mapping
        (Asset detectionUnit, FtpConnection ftpConnection, SnmpClientConfiguration clientConfiguration, Asset[] detectors)[] GetNtcip1206DetectionUnitsMapping();

        List<Asset> GetAllAssets();

        //Get NTCIP1206 detectors
        Dictionary<string, Asset[]> GetNTCIP1206Detectors();

        Asset GetDetectorByExternalId(string externalId);
        /// <summary>
        /// The numeric id selects the parent unit; the overload below picks one associated detector
        /// by code.
        /// </summary>
        Asset[] GetAssociatedDetectors(int id);  
        Asset GetAssociatedDetector(int id, string code);

        bool HasDetectorsAssociated(int id);
        Asset GetDeviceByUID(string UID);

        List<Asset> GetDetectionUnitDetectors(int detectionUnitId);
        /// <summary>
        /// Detection units are keyed by a string, while traffic detectors are grouped into arrays
        /// under an int key.
        /// </summary>
        Dictionary<string, Asset> LoadDetectionUnits();
        Dictionary<int, Asset[]> LoadTrafficDetectors();

    }
}
