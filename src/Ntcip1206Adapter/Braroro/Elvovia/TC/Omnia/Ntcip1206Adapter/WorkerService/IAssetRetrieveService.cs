using System.Collections.Generic;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Omnia.Ntcip1206Adapter.Abstractions.Data;
using Braroro.Elvovia.TC.Libs.Abstractions.SnmpClient;

namespace Braroro.Elvovia.TC.Omnia.Ntcip1206Adapter.WorkerService
{
    /// <summary>
    /// IAssetRetrieveService
    /// </summary>
    public interface IAssetRetrieveService
    {
        /// <summary>
        /// Get ntcip 1206 detection units
        /// </summary>
        /// <returns></returns>
        List<Asset> GetNtcip1206DetectionUnits();
        /// <summary>
        /// Get Ftp connection value
        /// </summary>
        /// <returns></returns>
        Dictionary<string, IFtpClientConfiguration> GetFtpConnectionValue();
        /// <summary>
        /// Get SNMP connection value
        /// </summary>
        /// <returns></returns>
        Dictionary<string, ISnmpClientConfiguration> GetSNMPConnectionValue();
        /// <summary>
        /// Get Ntcip1206 detectors
        /// </summary>
        /// <returns></returns>
        Dictionary<string, List<Asset>> GetNtcip1206Detectors();
        /// <summary>
        /// Force data to be reloaded
        /// </summary>
        void ForceDataToBeReloaded();
    }
}
