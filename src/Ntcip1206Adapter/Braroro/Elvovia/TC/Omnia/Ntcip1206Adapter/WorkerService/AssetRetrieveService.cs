/*
 * Loads the NTCIP 1206 detection units from the status map, along with their detectors and their
 * SNMP and FTP connection settings, and caches all of them. Every getter first runs
 * GetAssetsAndConfigurations. That method rebuilds the cache only while toBeReloaded is set, then
 * returns its field. ForceDataToBeReloaded sets the flag, so the next getter call rebuilds
 * everything. A rebuild assigns new lists and dictionaries, so callers keep whatever collections
 * they fetched earlier.
 */
using Ntcip1206Adapter.Data.Model;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Libs.Abstractions.SnmpClient;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Libs.StatusMap;
using Braroro.Elvovia.TC.Omnia.Ntcip1206Adapter.Abstractions.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using Unosquare.Swan;

namespace Braroro.Elvovia.TC.Omnia.Ntcip1206Adapter.WorkerService
{
    public class AssetRetrieveService : IAssetRetrieveService
    {
        private readonly IStatusMap statusMap;
        private readonly object locker = new object();

        private List<Asset> detectionUnits;
        private Dictionary<string, List<Asset>> detectors;
        private Dictionary<string, ISnmpClientConfiguration> DCMConnectionValues;
        private Dictionary<string, IFtpClientConfiguration> FTPConnectionValues;

        /// <summary>
        /// Starts true so the first getter call performs the initial load.
        /// </summary>
        private bool toBeReloaded;

        public AssetRetrieveService(IStatusMap statusMap)
        {
            this.statusMap = statusMap ?? throw new ArgumentNullException(nameof(statusMap));

            toBeReloaded = true;
        }

        public List<Asset> GetNtcip1206DetectionUnits()
        {
            GetAssetsAndConfigurations();
            return detectionUnits;
        }

        public Dictionary<string, IFtpClientConfiguration> GetFtpConnectionValue()
        {
            GetAssetsAndConfigurations();
            return FTPConnectionValues;
        }

        public Dictionary<string, ISnmpClientConfiguration> GetSNMPConnectionValue()
        {
            GetAssetsAndConfigurations();
            return DCMConnectionValues;
        }

        public Dictionary<string, List<Asset>> GetNtcip1206Detectors()
        {
            GetAssetsAndConfigurations();
            return detectors;
        }

        public void ForceDataToBeReloaded()
        {
            lock (locker)
            {
                toBeReloaded = true;
            }
        }

        /// <summary>
        /// Rebuilds the four cached collections in order; detectors and both configuration maps are
        /// derived from detectionUnits, so it must be built first.
        /// </summary>
        private void GetAssetsAndConfigurations()
        {
            lock (locker)
            {
                if (!toBeReloaded)
                {
                    return;
                }

                var assetParameter = new AssetParameter() { Key = "PROTOCOL_TYPE", Value = "NTCIP_1206" };
                // A unit qualifies when any parameter has key PROTOCOL_TYPE and value text exactly
                // "NTCIP_1206"; both comparisons are case-sensitive.
                detectionUnits = statusMap.Asset.GetAll(AssetType.DetectionUnit).Where(x => x.Parameters.Any(a => a.Key == assetParameter.Key && a.Value != null && a.Value.ToString() == (string)assetParameter.Value)).ToList();

                // Take all detectors to reduce the number of info retrieving
                var allDetectors = statusMap.Asset.GetAll(AssetType.DetectionUnitMonitor).ToList();
                detectors = new Dictionary<string, List<Asset>>();
                foreach (var detectionUnit in detectionUnits)
                {
                    // Detectors are matched on the unit's Id but stored under its Uid; the key
                    // check is case-insensitive, and the values are compared as text, e.g. a unit
                    // with Id 7 takes detectors whose DetectionUnitId parameter is "7". A unit
                    // with no matches gets an empty list, and a repeated Uid overwrites the
                    // earlier list.
                    detectors[detectionUnit.Uid] = new List<Asset>(allDetectors.Where(x => x.Parameters.Any(y => y.Key.ToLower() == "detectionunitid" && y.Value != null && y.Value.ToString() == detectionUnit.Id.ToString()))
                                                                                      .ToList());
                }

                // Every configuration uses SNMP V1, whatever the asset parameters say.
                DCMConnectionValues = new Dictionary<string, ISnmpClientConfiguration>();
                string address = "IP_ADDRESS";
                string port = "SNMP";
                string community = "SNMP_COMMUNITY";
                foreach (var asset in detectionUnits)
                {
                    // A missing parameter yields an empty string and a missing or non-numeric port
                    // yields 0, so one unit's settings can't abort the reload of all units.
                    DCMConnectionValues.Add(asset.Uid, new SnmpClientConfiguration()
                    {
                        Host = asset.Parameters.FirstOrDefault(p => p.Key == address && p.Value != null)?.Value.ToString() ?? string.Empty,
                        Port = int.TryParse(asset.Parameters.FirstOrDefault(p => p.Key == port && p.Value != null)?.Value.ToString(), out int snmpPort) ? snmpPort : 0,
                        Community = asset.Parameters.FirstOrDefault(p => p.Key == community && p.Value != null)?.Value.ToString() ?? string.Empty,
                        Version = SnmpVersion.V1
                    });
                }
                
                FTPConnectionValues = new Dictionary<string, IFtpClientConfiguration>();
                string ftpAddress = "FTP_ADDRESS";
                string ftpUsername = "FTP_USERNAME";
                string ftpPassword = "FTP_PASSWORD";
                string ftpPort = "FTP_PORT";
                foreach (var asset in detectionUnits)
                {
                    // Add throws if two units share a Uid. Missing parameters and ports are
                    // handled as for SNMP.
                    FTPConnectionValues.Add(asset.Uid, new FtpClientConfiguration()
                    {
                        Host = asset.Parameters.FirstOrDefault(p => p.Key == ftpAddress && p.Value != null)?.Value.ToString() ?? string.Empty,
                        Username = asset.Parameters.FirstOrDefault(p => p.Key == ftpUsername && p.Value != null)?.Value.ToString() ?? string.Empty,
                        Password = asset.Parameters.FirstOrDefault(p => p.Key == ftpPassword && p.Value != null)?.Value.ToString() ?? string.Empty,
                        Port = int.TryParse(asset.Parameters.FirstOrDefault(p => p.Key == ftpPort && p.Value != null)?.Value.ToString(), out int ftpPortValue) ? ftpPortValue : 0
                    });
                }
                
                // Cleared only after every collection is built, so if an exception is thrown
                // earlier the flag stays set and the next getter call tries the load again.
                toBeReloaded = false;

                // The detector total sums the list sizes, while the two configuration counts equal
                // the dictionary entry counts.
                int numDetectors = 0; detectors.ForEach((x, y) => { numDetectors += y.Count; });
                int numSNMPConfigurations = 0; DCMConnectionValues.ForEach((x, y) => { numSNMPConfigurations++; });
                int numFTPConfigurations = 0; FTPConnectionValues.ForEach((x, y) => { numFTPConfigurations++; });

                Logger.Info($"Total DU: {detectionUnits.Count}; Total Detectors: {numDetectors}; Total SMNP Configurations: {numSNMPConfigurations}; Total FTP Configurations: {numFTPConfigurations}");
            }
        }
    }
}
