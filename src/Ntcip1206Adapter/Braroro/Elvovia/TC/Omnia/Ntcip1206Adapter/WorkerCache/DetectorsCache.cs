/*
 * Keeps an in-memory copy of the traffic detection units and traffic detectors that the status map
 * holds for the configured system UID. The units are read first, keyed by their Id, and the
 * detectors are then grouped under the unit whose Id matches their detection-unit parameter. Both
 * sets load lazily on first access under one lock and stay cached once a load succeeds. An empty
 * or failed load leaves the field null, so the next access queries the status map again. The
 * public methods are lookups over these two dictionaries, plus a mapping that builds FTP and SNMP
 * connection settings for each NTCIP 1206 unit from its parameters.
 */
using Braroro.Elvovia.Libs.Net.Ftp;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Libs.Abstractions.SnmpClient;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Libs.StatusMap;
using Braroro.Elvovia.TC.Omnia.Ntcip1206Adapter.Config;
using Braroro.Elvovia.TC.Omnia.Ntcip1206Adapter.Logic;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Braroro.Elvovia.TC.Omnia.Ntcip1206Adapter.WorkerCache
{
    public class DetectorsCache : IDetectorsCache
    {
        #region private members

        /// <summary>
        ///     Key is the Id of the Asset
        /// </summary>
        private Dictionary<string, Asset> detectionUnits;

        /// <summary>
        ///     Key is the Id of the detector unit's Asset
        /// </summary>
        private Dictionary<int, Asset[]> trafficDetectors;

        protected readonly IStatusMap statusMap;
        protected readonly IDetectorsCacheConfig config;

        #region private lazy properties

        /// <summary>
        /// Falls through to LoadDetectionUnits while the field is null; that loader stores the
        /// field only when at least one unit was found.
        /// </summary>
        private Dictionary<string, Asset> DetectionUnits => detectionUnits ?? LoadDetectionUnits();

        /// <summary>
        /// Needs DetectionUnits to be loaded, because the detector grouping is built over the
        /// cached units' keys.
        /// </summary>
        private Dictionary<int, Asset[]> TrafficDetectors => trafficDetectors ?? LoadTrafficDetectors();

        #endregion private lazy properties

        #endregion private members

        /// <summary>
        /// Serializes the loads and most reads. Nesting is allowed because C# lock is re-entrant on
        /// the same thread: a lazy property read inside a locked method can enter the locked loader
        /// without deadlocking.
        /// </summary>
        private readonly object lockObj = new object();

        public DetectorsCache(IStatusMap statusMap, IDetectorsCacheConfig config)
        {
            this.statusMap = statusMap ?? throw new ArgumentNullException(nameof(statusMap));
            this.config = config ?? throw new ArgumentNullException(nameof(config));
        }

        public Asset GetDetectorUnit(string id)
        {
            // Takes the string form of the unit's Id, since the dictionary is keyed by
            // asset.Id.ToString(). This method takes no lock of its own; only the loader behind
            // DetectionUnits locks.
            if (!DetectionUnits.TryGetValue(id, out Asset unit))
            {
                return null;
            }

            return unit;
        }

        public Asset GetDetectorUnitById(int Id)
        {
            lock (lockObj)
            {
                // The SystemUid test repeats the filter already applied at load time, so a match
                // on Id alone gives the same asset.
                return DetectionUnits.Values.FirstOrDefault(asset => (asset.Id == Id && asset.SystemUid.ToLower() == config.SystemUID.ToLower()));
            }
        }

        public Asset GetDetectionUnitByExternalId(string externalId)
        {
            lock (lockObj)
            {
                return DetectionUnits.Values.FirstOrDefault(asset => (asset.ExternalId == externalId && asset.SystemUid.ToLower() == config.SystemUID.ToLower()));
            }
        }

        public Asset GetDetectorByExternalId(string externalId)
        {
            lock (lockObj)
            {
                // Scans the detectors of every unit in turn and returns the first one whose
                // ExternalId matches.
                return TrafficDetectors.Values.SelectMany(detectors => detectors).FirstOrDefault(detector => (detector.ExternalId == externalId && detector.SystemUid.ToLower() == config.SystemUID.ToLower()));
            }
        }

        public List<Asset> GetDetectionUnitDetectors(int detectionUnitId)
        {
            lock (lockObj)
            {
                if (TrafficDetectors.TryGetValue(detectionUnitId, out Asset[] detectors))
                {
                    // ToList gives the caller a new list, so adding to or removing from it leaves
                    // the cached array unchanged.
                    return detectors.ToList();
                }

                return new List<Asset>();
            }
        }

        /// <summary>
        /// Returns all detectors of the detection units as tuples of ExternalId and asset
        /// </summary>
        /// <returns></returns>
        public (string, Asset)[] GetDetectorUnits()
        {
            lock (lockObj)
            {
                // A detector appears once per unit it is grouped under. Units with an empty array
                // add nothing.
                return TrafficDetectors.SelectMany(kvp => kvp.Value.Select(asset => (asset.ExternalId, asset))).ToArray();
            }
        }

        public (string, Asset)[] GetDetectionUnits()
        {
            return DetectionUnits.Select(pair => (pair.Key, pair.Value)).ToArray();
        }

        public Asset GetAssociatedDetector(int id, string code)
        {
            if (!TrafficDetectors.TryGetValue(id, out Asset[] values))
            {
                return null;
            }

            // Returns null both when the unit Id is unknown and when no detector of that unit has
            // the given Code.
            return values.FirstOrDefault(d => d.Code == code);
        }

        public Asset[] GetAssociatedDetectors(int id)
        {
            if (!TrafficDetectors.TryGetValue(id, out Asset[] detectors))
            {
                return Array.Empty<Asset>();
            }
            // Returns the cached array itself rather than a copy.
            return detectors;
        }

        public bool HasDetectorsAssociated(int id)
        {
            // False for an unknown unit and also for a known unit whose detector array is empty.
            return TrafficDetectors.TryGetValue(id, out Asset[] detectors) && detectors.Any();
        }

        /// <summary>
        /// Returns dictionary (<see cref="Dictionary{TKey, TValue}"/>) where index (TKey) is the detection unit id (<see cref="string"/>) and value (TValue) is the array of detectors (<see cref="Asset[]"/>) 
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, Asset[]> GetNTCIP1206Detectors()
        {
            lock (lockObj)
            {
                // Regroups the detectors by reading their detection-unit parameter again, keyed by
                // the unit's string Id. `is` with a constant pattern is an equality test here. For
                // example, unit "7" collects every detector whose parameter value parses to 7.
                // Values that are null or not an integer match no unit.
                return DetectionUnits.ToDictionary(du => du.Key, du => TrafficDetectors.Values.SelectMany(td => td).Where(td => td.Parameters.Any(p => p.Key.ToLower() is ConstantsParameter.ParamDU && p.Value != null && int.TryParse(p.Value.ToString(), out int duid) && duid == int.Parse(du.Key))).ToArray());
            }
        }

        /// <summary>
        /// Returns array of mapping for each NTCIP 1206 detection unit that has detectors.
        /// Mapping is a tuple with the following fields:
        /// - DetectionUnit as Asset
        /// - Ftp Connection obtained from the ftp configuration parameters of the Detection Unit
        /// - SNMP client configuration obtained from the snmp configuration parameters of the Detection Unit
        /// - Array of associated detectors for detection unit
        /// </summary>
        /// <returns></returns>
        public (Asset detectionUnit, FtpConnection ftpConnection, SnmpClientConfiguration clientConfiguration, Asset[] detectors)[] GetNtcip1206DetectionUnitsMapping()
        {
            lock (lockObj)
            {
                // Only units that pass IsNtcip1206DetectionUnit are mapped.
                return DetectionUnits.Values.Where(unit => unit.IsNtcip1206DetectionUnit()).ToList().Select(unit =>
                {
                    // A missing or null parameter becomes an empty string, and a port that fails
                    // int.TryParse becomes 0. For example, "21" gives port 21, while "abc" or no
                    // parameter at all gives 0.
                    FtpConnection ftpConn = new FtpConnection
                    {
                        Url = unit.Parameters.FirstOrDefault(p => p.Key == ConstantsParameter.ParamFtpAddress && p.Value != null)?.Value.ToString() ?? string.Empty,
                        Username = unit.Parameters.FirstOrDefault(p => p.Key == ConstantsParameter.ParamFtpUsername && p.Value != null)?.Value.ToString() ?? string.Empty,
                        Password = unit.Parameters.FirstOrDefault(p => p.Key == ConstantsParameter.ParamFtpPassword && p.Value != null)?.Value.ToString() ?? string.Empty,
                        Port = int.TryParse(unit.Parameters.FirstOrDefault(p => p.Key == ConstantsParameter.ParamFtpPort && p.Value != null)?.Value.ToString(), out int ftpPort) ? ftpPort : 0,
                    };
                    // The SNMP settings come from the unit's DMN parameters and always use
                    // SnmpVersion.Two.
                    var snmpConfig = new SnmpClientConfiguration()
                    {
                        Host = unit.Parameters.FirstOrDefault(p => p.Key == ConstantsParameter.ParamDmnAddress && p.Value != null)?.Value.ToString() ?? string.Empty,
                        Port = int.TryParse(unit.Parameters.FirstOrDefault(p => p.Key == ConstantsParameter.ParamDmnPort && p.Value != null)?.Value.ToString(), out int snmpPort) ? snmpPort : 0,
                        Community = unit.Parameters.FirstOrDefault(p => p.Key == ConstantsParameter.ParamDmnCommunity && p.Value != null)?.Value.ToString() ?? string.Empty,
                        Version = SnmpVersion.Two
                    };

                    // The empty array covers a unit that has no entry in the grouping; the Where
                    // below then drops that unit from the result.
                    Asset[] detectors = TrafficDetectors.TryGetValue(unit.Id, out Asset[] dets) ? dets : new Asset[] { };
                    return (unit, ftpConn, snmpConfig, detectors);
                })
                .Where(mapping => mapping.detectors.Any()).ToArray();
            }
        }

        /// <summary>
        /// Load detection Units from statusmap
        /// </summary>
        public Dictionary<string, Asset> LoadDetectionUnits()
        {
            lock (lockObj)
            {
                if (detectionUnits != null)
                {
                    return detectionUnits;
                }

                try
                {
                    // Lowercasing on both sides makes the SystemUid match case-insensitive. For
                    // example, "ABC" and "abc" select the same assets.
                    var systemUid = config.SystemUID.ToLower();
                    Logger.Info($"config.SystemUID.ToLower(): {systemUid}");
                    // Assets with a null or empty SystemUid are excluded before the comparison, so
                    // later SystemUid.ToLower calls on cached assets do not meet null.
                    List<Asset> detectionUnitList = statusMap.Asset.GetAll(AssetType.TrafficDetectionUnit).Where(x => (!string.IsNullOrEmpty(x.SystemUid) && x.SystemUid.ToLower() == config.SystemUID.ToLower())).ToList();

                    if (!detectionUnitList.Any())
                    {
                        Logger.Info($"empty detectionUnitList in statusmap");
                        // Nothing is stored, so each later access to DetectionUnits queries the
                        // status map again until units exist.
                        return new Dictionary<string, Asset>();
                    }
                    // Two units with the same Id make ToDictionary throw; the catch below then
                    // logs the error and returns an empty, uncached dictionary.
                    Dictionary<string, Asset> result = detectionUnitList.ToDictionary(asset => asset.Id.ToString(), asset => asset);
                    Logger.Info($"Total {AssetType.TrafficDetectionUnit} new loaded: {result.Count}");
                    detectionUnits = result;
                    return result;
                }
                catch (Exception e)
                {
                    Logger.Error($"Unable to handle get devices", e);
                    return new Dictionary<string, Asset>();
                }
            }
        }

        /// <summary>
        /// Loads from statusmap the traffic detectors which are related to a detection unit. The detectors are grouped by detection unit.
        /// The parameter "detectionunitid" (of the child detectors) is used to group detectors into detection unit
        /// </summary>
        public Dictionary<int, Asset[]> LoadTrafficDetectors()
        {
            lock (lockObj)
            {
                if (trafficDetectors != null)
                {
                    return trafficDetectors;
                }

                try
                {
                    // Applies the same SystemUid filter as the unit load, but to TrafficDetector
                    // assets.
                    List<Asset> detectors = statusMap.Asset.GetAll(AssetType.TrafficDetector).Where(x => (!string.IsNullOrEmpty(x.SystemUid) && x.SystemUid.ToLower() == config.SystemUID.ToLower())).ToList();

                    if (!detectors.Any())
                    {
                        Logger.Info($"empty TrafficDetectors in statusmap");
                        return new Dictionary<int, Asset[]>();
                    }

                    // Every cached unit gets an entry, possibly an empty array. int.Parse cannot
                    // fail on these keys because they were produced from integer Ids. A detector
                    // whose parameter names no loaded unit is left out. For example, with units 3
                    // and 5, a detector pointing to 9 appears nowhere.
                    Dictionary<int, Asset[]> res = DetectionUnits.ToDictionary(du => int.Parse(du.Key), du => detectors.Where(td => td.Parameters.Any(param => param.Key.ToLower() == ConstantsParameter.ParamDU && param.Value != null && int.TryParse(param.Value.ToString(), out int duid) && duid == int.Parse(du.Key))).ToArray());

                    // Counts only the detectors that were placed under a unit, not every detector
                    // read from the status map.
                    int total = res.SelectMany(p => p.Value).Count();
                    Logger.Info($"Total {AssetType.TrafficDetector} loaded: {total}");
                    // The result is cached only on success, with the units loaded. Empty or failed
                    // loads are retried on the next access.
                    if (detectionUnits != null) trafficDetectors = res;
                    return res;
                }
                catch (Exception e)
                {
                    Logger.Error($"empty TrafficDetectors in statusmap", e);
                    return new Dictionary<int, Asset[]>();
                }
            }
        }

        /// <summary>
        /// Get all assets of this microservice
        /// </summary>
        /// <returns></returns>
        public List<Asset> GetAllAssets()
        {
            lock (lockObj)
            {
                List<Asset> allAssets = new List<Asset>();
                // Units come first, then detectors in unit order. A detector grouped under several
                // units would be added more than once.
                allAssets.AddRange(DetectionUnits.Values);
                allAssets.AddRange(TrafficDetectors.Values.SelectMany(detectors => detectors));

                return allAssets;
            }
        }

        /// <summary>
        /// Get device by UID (Could be detection unit or detector)
        /// </summary>
        /// <param name="UID"></param>
        /// <returns></returns>
        public Asset GetDeviceByUID(string UID)
        {
            // Null, empty or whitespace UIDs return null without touching either cache.
            if (!string.IsNullOrWhiteSpace(UID))
            {
                // Reads the backing fields directly instead of the lazy properties, so nothing is
                // loaded here. Before a successful load this method returns null.
                if (detectionUnits != null)
                {
                    // When no unit matches, FirstOrDefault yields a default pair whose Value is
                    // null, which the next check handles.
                    var detectionUnit = detectionUnits.Where(x => x.Value.Uid == UID).FirstOrDefault().Value;
                    if (detectionUnit != null)
                    {
                        return detectionUnit;
                    }
                }

                if (trafficDetectors != null)
                {
                    // Units are searched before detectors, so a unit wins if both share the same
                    // UID.
                    var detector = trafficDetectors.SelectMany(x => x.Value).FirstOrDefault(asset => asset.Uid == UID);
                    if (detector != null)
                    {
                        return detector;
                    }
                }

                return null;
            }
            else
            {
                return null;
            }
        }
    }
}
