/*
 * Periodically reads traffic measurements from NTCIP 1206 detection units and saves them as
 * MeasurementDto records in a local repository. Each timer tick loads the detector cache and runs
 * every mapped unit in parallel. For each unit, its listed files are fetched over FTP or SFTP and
 * decoded from BER into data-structure rows. Each row is tagged with a study type read over SNMP
 * and then turned into DTOs by a binned or a PVR decoder. Study configuration read over SNMP is
 * kept per device host in two concurrent dictionaries and reused by later rows, units and ticks
 * for that host. A failed download, decode or read skips only that file, and any other exception
 * ends only that unit's pass.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Braroro.Elvovia.Libs.DependencyInjection;
using Braroro.Elvovia.Libs.Net.Ftp;
using Braroro.Elvovia.TC.Libs.Abstractions;
using Braroro.Elvovia.TC.Libs.Abstractions.DataPersistence;
using Braroro.Elvovia.TC.Libs.Abstractions.Extensions;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Libs.Abstractions.ServiceHosting;
using Braroro.Elvovia.TC.Libs.Abstractions.SnmpClient;
using Braroro.Elvovia.TC.Libs.Abstractions.Util;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Omnia.Ntcip1206.Lib.Snmp;
using Braroro.Elvovia.TC.Omnia.Ntcip1206.Lib.Snmp.Model;
using Braroro.Elvovia.TC.Omnia.Ntcip1206Adapter.Config;
using Braroro.Elvovia.TC.Omnia.Ntcip1206Adapter.DataModel;
using Braroro.Elvovia.TC.Omnia.Ntcip1206Adapter.Logic;
using Braroro.Elvovia.TC.Omnia.Ntcip1206Adapter.WorkerCache;
using BinFiltersConfiguration = Ntcip1206Adapter.Data.Model.BinFiltersConfiguration;

namespace Braroro.Elvovia.TC.Omnia.Ntcip1206Adapter.Tasks
{
    /// <summary>
    /// Work begins only after ExecuteAsync calls StartTimer; every later pass runs from
    /// OnTimerElapsed.
    /// </summary>
    public class MeasurementReadTask : HostedServiceBase
    {
        private readonly IRepository<MeasurementDto> repository;

        protected readonly IDependencyResolver dependencyResolver;

        /// <summary>
        /// Bin filter configurations per device host, filled over SNMP the first time a host is
        /// seen. GetDesiredBinnedStudyNum writes resolved study numbers into these cached objects,
        /// so later calls for that host can skip the bin-table search.
        /// </summary>
        private readonly ConcurrentDictionary<string, List<BinFiltersConfiguration>> binsFilterConfigurations = new ConcurrentDictionary<string, List<BinFiltersConfiguration>>();

        /// <summary>
        /// Per device host, maps each PVR study number to the parameter ids of its records, in
        /// table order; nothing here removes or refreshes an entry once it is added.
        /// </summary>
        private readonly ConcurrentDictionary<string, Dictionary<int, string[]>> hostToPvrStudyConfigTable = new ConcurrentDictionary<string, Dictionary<int, string[]>>();
        private readonly IMeasurementReadTaskConfig config;
        private readonly IDetectorsCache detectorsCache;

        public MeasurementReadTask(IDependencyResolver dependencyResolver, IRepository<MeasurementDto> repository,
            IMeasurementReadTaskConfig config, IDetectorsCache detectorsCache)
        {
            this.dependencyResolver = dependencyResolver ?? throw new ArgumentNullException(nameof(dependencyResolver));
            this.repository = repository ?? throw new ArgumentNullException(nameof(repository));
            this.config = config ?? throw new ArgumentNullException(nameof(config));
            this.detectorsCache = detectorsCache ?? throw new ArgumentNullException(nameof(detectorsCache));
        }

        protected override Task ExecuteAsync(CancellationToken cancellationToken)
        {
            // When disabled, the service finishes at once and no timer is started, so no
            // measurements are ever read.
            if (!config.Enabled)
            {
                return Task.CompletedTask;
            }

            StartTimer(config.Timer);

            return Task.CompletedTask;
        }

        protected override void OnTimerElapsed(object state)
        {
            detectorsCache.LoadDetectionUnits();

            var detectors = detectorsCache.GetNtcip1206DetectionUnitsMapping();
            Logger.Info($"Retrieved {detectors.Length} detection units from StatusMap");

            if (!detectors.Any())
            {
                return;
            }

            // Units run concurrently, which is why the per-host caches are ConcurrentDictionary
            // instances. GetMeasures catches its own exceptions, so one failing unit does not
            // fault the loop or the other units.
            Parallel.ForEach(detectors, ProcessDetectionUnit);
        }

        private void GetMeasures(Asset detectionUnit, IFtpConnection ftpConnection, ISnmpClientConfiguration dmcConnection)
        {
            var logPreamble = $"DU {detectionUnit.Uid} | ";
            try
            {
                var filesInFolder = detectionUnit.GetFilesToBeDownloaded();

                if (!filesInFolder.Any())
                {
                    Logger.Info($"{logPreamble}No files found to be downloaded");
                    return;
                }

                Logger.Info($"{logPreamble}Initializing FTP connection");

                // Port 22 selects the SFTP client and any other port the plain FTP client.
                IFtpClient ftpClient = ftpConnection.Port == 22 ? dependencyResolver.Resolve<ISFtpClient>() : dependencyResolver.Resolve<IFtpClient>();
                // The client is released when this unit's pass ends, whether it succeeds or throws.
                using var ftpSession = ftpClient as IDisposable;

                ftpClient.Connect(ftpConnection, 5000);
                // One SNMP client is resolved per unit and reused for every file of that unit.
                var client = dependencyResolver.ResolveSnmpClientNtcip(dmcConnection);

                foreach (var file in filesInFolder)
                {
                    var fileLogPreamble = $"{logPreamble} | {file} | ";

                    // A failed download skips only this file; the loop moves on to the next one.
                    if (!ftpClient.TryDownload(file, out var downloadedFile, out var exception))
                    {
                        Logger.Warn($"{fileLogPreamble}Can't download file from host {ftpConnection.Url}: {exception.Message}");
                        continue;
                    }

                    if (!downloadedFile.TryDecodeBerFile(out var dmcTable, out exception))
                    {
                        Logger.Warn($"{fileLogPreamble}Unable to decode Ber file: {exception?.Message}");
                        continue;
                    }

                    // Study types must be set before TryReadRawData runs, because it chooses each
                    // row's decoder from row.StudyType. An SNMP failure here ends the whole unit's
                    // pass through the outer catch.
                    foreach (var row in dmcTable)
                    {
                        row.StudyType = client.GetStudyType(row.StudyNum);
                    }

                    // A read failure drops every measure of this file, because TryReadRawData
                    // returns all rows or none.
                    if (!TryReadRawData(detectionUnit, dmcConnection, client, dmcTable, out var measures, out exception))
                    {
                        Logger.Warn($"{fileLogPreamble}Error while read measures from raw data", exception);
                        continue;

                    }

                    if (!measures.Any())
                    {
                        Logger.Info($"{fileLogPreamble}No measures have been imported");
                        continue;

                    }

                    Logger.Info($"{fileLogPreamble}A total of {measures.Count} measures have been retrieved - saving on local DB");
                    repository.AddRange(measures);
                }
            }
            catch (Exception e)
            {
                Logger.Warn($"{logPreamble}Error on get measures", e);
            }
        }

        /// <summary>
        /// Builds the DTOs for every row of one decoded file, and all of them share one
        /// SequenceGroupGUID. Rows whose study type is neither Binned nor Pvr, or whose decoder
        /// returns null, add nothing. Any exception discards the rows gathered so far and comes
        /// back through exception with measures null. That includes a unit Uid that Guid.Parse
        /// rejects.
        /// </summary>
        private bool TryReadRawData(Asset detectionUnit, ISnmpClientConfiguration dmcConnection, ISnmpClientNtcip1206 snmpClient, List<DcmDataStructureTable> dmcTable, out List<MeasurementDto> measures,
            out Exception exception)
        {
            try
            {
                var sequenceGuid = Guid.NewGuid();
                measures = new List<MeasurementDto>();

                Func<Asset, ISnmpClientConfiguration, ISnmpClientNtcip1206, DcmDataStructureTable, MeasurementDto[]> DeserializerFactory(StudyType type)
                {
                    switch (type)
                    {
                        case StudyType.Binned:
                            return GetBinnedMeasures;
                        case StudyType.Pvr:
                            return GetPvrMeasures;
                        default:
                            return null;
                    }
                }

                foreach (var row in dmcTable)
                {
                    var deserializer = DeserializerFactory(row.StudyType);

                    var dtos = deserializer?.Invoke(detectionUnit, dmcConnection, snmpClient, row);

                    if (dtos == null)
                    {
                        continue;
                    }

                    // Each returned DTO is stamped with the unit, the batch GUID, the creation
                    // time and the row's time window and study type, so the decoders only fill in
                    // the counts.
                    measures.AddRange(dtos.ForEachItem(m =>
                    {
                        // Set DetectionUnitGUID
                        m.DetectionUnitGUID = Guid.Parse(detectionUnit.Uid);

                        // Set SequenceGroupGUID
                        m.SequenceGroupGUID = sequenceGuid;

                        // Set Created 
                        m.Created = Clock.Now;

                        // Set EndTime
                        m.EndTime = row.EndTime;

                        // Set StartTime
                        m.StartTime = row.StartTime;

                        // Set StudyType
                        m.StudyType = row.StudyType;
                    }));
                }

                exception = null;
                return true;
            }
            catch (Exception e)
            {
                measures = null;
                exception = e;
                return false;
            }
        }

        /// <summary>
        /// Finds the study number for each of the host's bin filter configurations and returns one
        /// number per configuration, in the same order. It returns null if the host has no
        /// configurations or if any configuration finds no matching study.
        /// </summary>
        private int[] GetDesiredBinnedStudyNum(ISnmpClientConfiguration dmcConnection, ISnmpClientNtcip1206 snmpClient)
        {
            var logPreamble = "Device " + dmcConnection.Host + " |";
            // With concurrent units on the same host, the SNMP read in this factory may run more
            // than once, but only one list is stored and used.
            var binsFilters = binsFilterConfigurations.GetOrAdd(dmcConnection.Host, h => snmpClient.GetBinsFilterConfigurations().Select(a => new BinFiltersConfiguration
            {
                dcmIOAMArrNum = a.Item1,
                dcmVehicleLength = a.Item2,
            }).ToList());

            if (!binsFilters.Any())
            {
                Logger.Warn(logPreamble + "Not found in bins configuration");
                return null;
            }

            // Every configuration was resolved on an earlier call, so the cached numbers are
            // returned without reading the bin table.
            if (binsFilters.All(c => c.studyNum != 0))
            {
                return binsFilters.Select(c => c.studyNum).ToArray();
            }

            var studySelected = new int[binsFilters.Count];

            var dcmBinTable = dependencyResolver.ResolveSnmpClientNtcip(dmcConnection).GetTable<DcmBinSCTable>();
            int i = 0;
            foreach (var x in binsFilters)
            {
                foreach (var studyNum in dcmBinTable.Select(s => s.dcmBSCStudyNum).Distinct())
                {
                    // A study matches only if its bin rows equal the filter count exactly and
                    // include every array and length filter number. For example, arrays {1,2} with
                    // lengths {5} need a study with exactly 3 rows whose filter numbers include 1,
                    // 2 and 5.
                    if (dcmBinTable.Where(s => s.dcmBSCStudyNum == studyNum).Count() != x.dcmIOAMArrNum.Length + x.dcmVehicleLength.Length) continue;
                    var missing = false;
                    foreach (var arrayNumFilter in x.dcmIOAMArrNum)
                    {
                        if (!dcmBinTable.Any(s => s.dcmBSCFilterNum == arrayNumFilter &&
                                                 s.dcmBSCStudyNum == studyNum)) missing = true;
                    }

                    if (missing) continue;

                    foreach (var dcmVehicleLengthFilter in x.dcmVehicleLength)
                    {
                        if (!dcmBinTable.Any(s => s.dcmBSCFilterNum == dcmVehicleLengthFilter &&
                                                 s.dcmBSCStudyNum == studyNum))
                            missing = true;
                    }

                    if (missing) continue;

                    // The number is written into the cached object, so it persists for later calls
                    // and is read back by GetBinnedMeasures.
                    x.studyNum = studyNum;
                    break;
                }

                // Zero means unresolved here. One unresolved configuration fails the whole call,
                // even though earlier configurations keep the numbers they were given.
                if (x.studyNum == 0)
                {
                    Logger.Warn(logPreamble + "Desired study not found in table DcmBinSCTable");
                    return null;
                }

                studySelected[i++] = x.studyNum;
            }

            return studySelected;
        }

        /// <summary>
        /// Decodes one binned row into one DTO per array. It returns null when the row's study is
        /// not one of the host's configured bin studies.
        /// </summary>
        private MeasurementDto[] GetBinnedMeasures(Asset detectionUnit, ISnmpClientConfiguration dmcConnection, ISnmpClientNtcip1206 snmpClient, DcmDataStructureTable row)
        {
            var logPreamble = "DU " + detectionUnit.Uid + " | ";

            var selectedStudyNums = GetDesiredBinnedStudyNum(dmcConnection, snmpClient);

            if (selectedStudyNums == null || !selectedStudyNums.Contains(row.StudyNum))
            {
                return null;
            }

            var binFiltersConfiguration = binsFilterConfigurations[dmcConnection.Host]
                .FirstOrDefault(d => d.studyNum == row.StudyNum);

            if (binFiltersConfiguration == null)
            {
                Logger.Warn(logPreamble + "Device " + dmcConnection.Host + " - Desired study not found");
                return null;
            }

            Logger.Info($"{logPreamble}{row}");

            // The number of decoded values is the array count times the length count, with at
            // least one column per array. For example, 2 arrays and 3 length filters give 6
            // values, and 3 arrays with no length filters give 3.
            var col = binFiltersConfiguration.dcmIOAMArrNum.Length * (binFiltersConfiguration.dcmVehicleLength.Length == 0 ? 1 : binFiltersConfiguration.dcmVehicleLength.Length);
            var binnedDataDecoding = row.Raw.GetBinnedDataDecoding(col);

            var dtos = new List<MeasurementDto>();
            for (int arrayNum = 1; arrayNum <= binFiltersConfiguration.dcmIOAMArrNum.Length; arrayNum++)
            {
                // ArrayNum is stored zero-based, as the process task reads it: array 1 is stored
                // as 0 and reaches detector "<unit>-1".
                var dto = new MeasurementDto
                {
                    ArrayNum = arrayNum - 1,
                    ClassificationEnabled = binFiltersConfiguration.dcmVehicleLength.Length != 0
                };

                for (int vehicleLength = 1; vehicleLength <= binFiltersConfiguration.dcmVehicleLength.Length; vehicleLength++)
                {
                    // With classification the decoded row is laid out array-major within each
                    // length class: index = arrayNum - 1 + arrayCount * (vehicleLength - 1). With
                    // 3 arrays and 2 lengths, array 2 in class 2 reads index 1 + 3 * 1 = 4. Class
                    // indexes are zero-based, so length class 1 lands in Class1Count.
                    dto.SetClassValue(vehicleLength - 1, binnedDataDecoding[arrayNum - 1 + binFiltersConfiguration.dcmIOAMArrNum.Length * (vehicleLength - 1)]);
                }

                if (!dto.ClassificationEnabled)
                {
                    // Without classification the row holds one total per array, so array 2 reads
                    // index 1.
                    dto.TotalVehiclesCount = binnedDataDecoding[arrayNum - 1];
                }

                dtos.Add(dto);
            }

            return dtos.ToArray();
        }

        private MeasurementDto[] GetPvrMeasures(Asset detectionUnit, ISnmpClientConfiguration dmcConnection, ISnmpClientNtcip1206 client, DcmDataStructureTable row)
        {
            var logPreamble = "DU " + detectionUnit.Uid + " | ";

            // An empty row or one with no raw payload yields no measures. It is not counted as a
            // failure.
            if (row.NumRecords == 0 || row.Raw == null)
            {
                Logger.Info(logPreamble + "Records are zero or raw is null | " + row.ToStringLog());
                return null;
            }

            // Study parameters are grouped by study number on first use for each host, keeping
            // each group's parameter order, which TryDecodeData relies on to split records.
            var studyConfigs = hostToPvrStudyConfigTable.GetOrAdd(dmcConnection.Host, key => client.GetStudyParameters().GroupBy(a => a.dcmPSCStudtNum).ToDictionary(g => g.Key, g => g.Select(a => a.dcmPvrParam).ToArray()));

            if (!studyConfigs.ContainsKey(row.StudyNum))
            {
                // The log line makes a fresh SNMP call for the study parameters instead of using
                // the cached table.
                Logger.Warn($"{logPreamble}No ids found for ds study {row.StudyNum} | encodedMeasures={client.GetStudyParameters()}");
                return null;
            }

            var parameters = studyConfigs[row.StudyNum];

            // NumRecords and the parameter ids together define how the raw bytes are cut into
            // records and fields.
            if (!row.Raw.TryDecodeData(row.NumRecords, parameters, out var decodedMeasures, out var exception))
            {
                Logger.Warn(logPreamble
                            + "Error on decoding data from table: " + exception?.Message
                            + "\ndcmDataStructureTable=" + row.ToStringLog()
                            + "\ndefinition=" + parameters.Select(a => Constants.Definition(a)).ToArray().ToStringLog(), exception);
                return null;
            }

            Logger.Info($"{logPreamble}Decoded {decodedMeasures.Count} measures: StartTime={row.StartTime} - EndTime={row.EndTime}");

            return decodedMeasures.ToMeasures();
        }

        /// <summary>
        /// Adapts the cache's mapping tuple to GetMeasures by passing its first three items.
        /// </summary>
        private void ProcessDetectionUnit((Asset, FtpConnection, SnmpClientConfiguration, Asset[]) asset)
        {
            GetMeasures(asset.Item1, asset.Item2, asset.Item3);
        }
    }
}
