/*
 * Downloads measurement files from roadside detection units, decodes them into MeasurementDB
 * records and sends aggregated or per-vehicle measurement collections to message broker topics.
 * ExecuteAsync starts five download timers, and each serves its own slice of the SNMP connection
 * entries with its own SNMP, SFTP and FTP clients. Those timers fetch files, decode them using
 * study configuration read over SNMP, and append the records to a cache shared under a lock.
 * OnTimerElapsed, the base timer callback, refreshes the device lists, advances a 300-second
 * window, sends the cached records that fall inside it and then trims them from the cache.
 */
using Ntcip1206Adapter.Data.Model;
using Braroro.Elvovia.Libs.DependencyInjection;
using Braroro.Elvovia.Libs.IO;
using Braroro.Elvovia.Libs.Net.Ftp;
using Braroro.Elvovia.TC.Libs.Abstractions;
using Braroro.Elvovia.TC.Libs.Abstractions.Extensions;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Libs.Abstractions.SnmpClient;
using Braroro.Elvovia.TC.Libs.Abstractions.Util;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Libs.Messaging;
using Braroro.Elvovia.TC.Libs.PubSub;
using Braroro.Elvovia.TC.Libs.StatusMap;
using Braroro.Elvovia.TC.Libs.Topics.Measurements;
using Braroro.Elvovia.TC.Omnia.Ntcip1206.Lib.Abstractions.Snmp;
using Braroro.Elvovia.TC.Omnia.Ntcip1206.Lib.Abstractions.Utility;
using Braroro.Elvovia.TC.Omnia.Ntcip1206.Lib.Snmp.Model;
using Braroro.Elvovia.TC.Omnia.Ntcip1206.Lib.Utility;
using Braroro.Elvovia.TC.Omnia.Ntcip1206Adapter.Abstractions.Config;
using Braroro.Elvovia.TC.Omnia.Ntcip1206Adapter.Abstractions.Data;
using Braroro.Elvovia.TC.Omnia.Ntcip1206Adapter.WorkerService;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace Braroro.Elvovia.TC.Omnia.Ntcip1206Adapter.Tasks
{
    /// <summary>
    /// Two timer loops share this instance's state. The five download timers fill measurementsCache
    /// and the per-host configuration caches. OnTimerElapsed reads a copy of the cache and removes
    /// what it has processed.
    /// </summary>
    public class TaskMeasurement : TaskBase
    {
        private readonly IMessageBroker messageBroker;
        private readonly ITaskMeasurementConfig config;
        /// <summary>
        /// The size of five is repeated in the ExecuteAsync loop, in the client arrays and in the
        /// slice arithmetic of GetMeasuresFromDevices. All of them must change together.
        /// </summary>
        private readonly ITimer[] timerGetMeasures = new ITimer[5];
        private readonly IFileHelper fileHelper;
        #region SNMP and FTP, timers, threadings
        /// <summary>
        /// Read once at construction. It serves as the download timer interval, as the Period of
        /// non-aggregated PVR samples, and as the step of the sliding window in non-aggregated
        /// mode.
        /// </summary>
        private readonly int getMeasuresInterval;
        private readonly int getConnectionValuesInterval;
        /// <summary>
        /// Indexed by timer index, so timer i only ever uses snmpClients[i], sFtpClients[i] and
        /// ftpClients[i].
        /// </summary>
        private readonly ISnmpClientNtcip1206[] snmpClients = new ISnmpClientNtcip1206[5];
        private readonly ISFtpClient[] sFtpClients = new ISFtpClient[5];
        private readonly IFtpClient[] ftpClients = new IFtpClient[5];
        /// <summary>
        /// Keyed by detection unit uid. The same key is used to index FTPConnectionValues and
        /// detectionUnitToDownloadedPath and to match Asset.Uid in detectionUnitsCache. GetDevices
        /// replaces this dictionary as a whole on every main tick.
        /// </summary>
        private Dictionary<string, ISnmpClientConfiguration> DCMConnectionValues;
        private Dictionary<string, IFtpClientConfiguration> FTPConnectionValues;
        private readonly ITimer timerGetConnectionValues;
        /// <summary>
        /// Guards measurementsCache in both directions: the download timers append to it, and the
        /// main tick copies it and removes entries from it.
        /// </summary>
        private readonly object locker = new object();
        /// <summary>
        /// Guards detectionUnitToDownloadedPath. Several download timers can add keys to that
        /// dictionary in the same tick.
        /// </summary>
        private readonly object downloadedPathLocker = new object();
        #endregion
        private readonly IMeasurementDbRepository measurementDbRepository;
        // The download timers add and read entries in parallel, so the list is a concurrent queue.
        private readonly ConcurrentQueue<BinFiltersConfiguration> binsFilterConfigurations = new ConcurrentQueue<BinFiltersConfiguration>();
        /// <summary>
        /// Chooses between per-vehicle PVR output with no alarms (true) and per-detector aggregates
        /// with alarms (false). It also decides how SetPeriodToConsider moves the window.
        /// </summary>
        private readonly bool notAggregatedData;
        /// <summary>
        /// Holds decoded records until a main tick sends them. An entry leaves the cache only when
        /// its MeasurementTime is at or before the end of a processed window.
        /// </summary>
        private readonly List<MeasurementDB> measurementsCache = new List<MeasurementDB>();
        /// <summary>
        /// Index 0 is the window start and index 1 is the window end. DateTime.MinValue at index 0
        /// marks the window as not yet set, which SetPeriodToConsider checks on its first call.
        /// </summary>
        private readonly DateTime[] PeriodToConsider = new DateTime[2] { DateTime.MinValue, DateTime.MinValue };
        /// <summary>
        /// Keyed by host. Each value is the PVR study configuration table that
        /// GetPVRDecodedMeasures needs to decode PVR rows from that host.
        /// </summary>
        private readonly ConcurrentDictionary<string, List<BaseTable>> hostToPVRStudyConfigTable = new ConcurrentDictionary<string, List<BaseTable>>();
        private readonly IAssetRetrieveService assetRetrieveService;
        private readonly IAlarmService operationalAlarmService;
        /// <summary>
        /// Matches the Class1Count to Class6Count properties that the binned path reads by
        /// reflection. A larger value would make GetProperty look up a property name that has no
        /// matching property.
        /// </summary>
        private readonly int maxNumClasses = 6;
        /// <summary>
        /// Per unit uid, a list of the most recently downloaded file paths, with the newest first.
        /// CheckIfAlreadyDownloaded consults it, and SetFileAsDownloaded keeps it short.
        /// </summary>
        private readonly Dictionary<string, LinkedList<string>> detectionUnitToDownloadedPath = new Dictionary<string, LinkedList<string>>();
        /// <summary>
        /// GetDevices replaces both caches on every main tick. The download timers and the builders
        /// look units and detectors up in them.
        /// </summary>
        private List<Asset> detectionUnitsCache;
        private Dictionary<string, List<Asset>> detectorsCache;

        /// <summary>
        /// Throws ArgumentNullException for each missing dependency. The intervals and the mode
        /// flag are copied from config here, so a later change to config does not reach this
        /// instance.
        /// </summary>
        public TaskMeasurement(IMessageBroker messageBroker, IStatusMap statusMap, ITaskMeasurementConfig config, ISnmpClientNtcip1206 snmpClient, IMeasurementDbRepository measurementDbRepository, IFileHelper fileHelper, IDependencyResolver dependencyResolver, IAssetRetrieveService assetRetrieveService, IAlarmService operationalAlarmService) : base(statusMap, snmpClient, dependencyResolver)
        {
            this.messageBroker = messageBroker ?? throw new ArgumentNullException(nameof(messageBroker));
            this.config = config ?? throw new ArgumentNullException(nameof(config));
            this.fileHelper = fileHelper ?? throw new ArgumentNullException(nameof(fileHelper));
            this.measurementDbRepository = measurementDbRepository ?? throw new ArgumentNullException(nameof(measurementDbRepository));
            this.assetRetrieveService = assetRetrieveService ?? throw new ArgumentNullException(nameof(assetRetrieveService));
            this.operationalAlarmService = operationalAlarmService ?? throw new ArgumentNullException(nameof(operationalAlarmService));
            this.getMeasuresInterval = this.config.GetMeasuresInterval;
            this.getConnectionValuesInterval = this.config.GetConnectionValuesInterval;
            this.notAggregatedData = this.config.NotAggregatedData;
        }

        /// <summary>
        /// Both paths return a completed task at once, and all further work happens on the timers.
        /// The cancellation token is not consulted here.
        /// </summary>
        protected override Task ExecuteAsync(CancellationToken cancellationToken)
        {
            // When disabled, no timers are created and the task ends at once.
            if (!config.Enabled)
            {
                return Task.CompletedTask;
            }

            // Each index resolves a fresh client of each kind before its timer is created. The
            // timer starts immediately, so clients must already exist by the time its first
            // callback runs.
            for (int i = 0; i < 5; i++)
            {
                sFtpClients[i] = dependencyResolver.Resolve<ISFtpClient>();
                ftpClients[i] = dependencyResolver.Resolve<IFtpClient>();
                snmpClients[i] = dependencyResolver.Resolve<ISnmpClientNtcip1206>();
                // Each of the five timers gets its own index as state, and that index selects its
                // slice of devices and its own SFTP, FTP and SNMP client. This keeps the timers
                // from sharing a connection.
                timerGetMeasures[i] = TimerFactory.CreateInstance(GetMeasuresFromDevices, i, getMeasuresInterval, TimerCallbackReentranceBehavior.ExecuteInParallelMode, $"GetMeasures{i}");
                timerGetMeasures[i].Start();
            }

            // The broker's name is set to the runtime type name of this task.
            messageBroker.Name = GetType().Name;
            // Devices are loaded before the main timer starts. The download timers already started
            // above return early until the connection values are present.
            GetDevices();
            // Starts the base class timer, with settings taken from config.Timer, which leads to
            // OnTimerElapsed.
            StartTimer(config.Timer);

            return Task.CompletedTask;
        }

        /// <summary>
        /// Steps run in a fixed order: refresh devices, move the window, copy the cache, send PVR
        /// and then binned data, and finally trim the cache. The window moves on every tick, even
        /// when the cache is empty and the method returns early, so an empty tick still consumes
        /// one window.
        /// </summary>
        protected override void OnTimerElapsed(object state)
        {
            Logger.Info("Work has been started...");
            // Refreshed before any lookup, so this tick's unit and detector matches use the latest
            // asset data.
            GetDevices();
            // Mutates the shared PeriodToConsider array. The two ends are read only after this
            // call has finished.
            SetPeriodToConsider();
            var endPeriod = PeriodToConsider[1];
            var startPeriod = PeriodToConsider[0];

            List<MeasurementDB> localMeasurementCache;
            // Works on a copy, so the download timers can keep appending to the shared cache under
            // the same lock while this pass runs.
            lock (locker)
            {
                localMeasurementCache = new List<MeasurementDB>(this.measurementsCache);
            }

            if (localMeasurementCache == null || !localMeasurementCache.Any())
            {
                // Returning here also skips the cleanup at the end of this method. Nothing is
                // lost, because there is nothing in the cache to remove.
                Logger.Info("No measures found");
                return;
            }

            Logger.Info($"{localMeasurementCache.Count()} measures found");
            Logger.Info($"Considering period: {startPeriod}, {endPeriod}");
            // The unit ids are logged one by one, each with its distinct start, end and study type
            // triples. Tuple equality compares values, so duplicates from the same file collapse
            // into one line.
            foreach (var detectionUnitGUID in localMeasurementCache.Select(m => m.DetectionUnitGUID).ToList().Distinct())
            {
                Logger.Info($"Periods for detection unit guid {detectionUnitGUID}:");
                localMeasurementCache.Where(d => d.DetectionUnitGUID == detectionUnitGUID)
                .Select(m => new Tuple<DateTime, DateTime, int>(m.StartMeasurementTime, m.MeasurementTime, m.StudyType))
                .Distinct().ForEachItem(m => Logger.Info($"from {m.Item1} to {m.Item2} (studyType {m.Item3})"));
            }

            // A measure counts only if its whole interval lies inside the period. One that
            // straddles the boundary is neither sent nor kept past the cleanup below if it ends
            // within the period.
            List<MeasurementDB> periodAvailableMeasures = localMeasurementCache.Where(m => (m.StartMeasurementTime >= startPeriod) && (m.MeasurementTime <= endPeriod)).ToList();
            // Example: for a window of 10:00 to 10:05, a record from 09:58 to 10:03 is not
            // selected. It is still removed by the cleanup below, because 10:03 is at or before
            // 10:05. Records of any other study type are never sent, but they are trimmed in the
            // same way.
            List<MeasurementDB> binnedMeasurements = periodAvailableMeasures.Where(m => m.StudyType == (int)SampleStudyType.Binned).ToList();
            List<MeasurementDB> pvrMeasurements = periodAvailableMeasures.Where(m => m.StudyType == (int)SampleStudyType.PVR).ToList();
            if (pvrMeasurements.Any())
            {
                Logger.Info($"{pvrMeasurements.Count()} PVR measurements found");
                // In non-aggregated mode each vehicle record goes out on its own, and no alarm
                // check runs.
                if (notAggregatedData)
                {
                    ProcessPVRMeasurementNotAggregated(pvrMeasurements);
                }
                else
                {
                    // Sends per-detector totals and per-class figures first, and only then scans
                    // the same records for alarms.
                    GetAndSendPVRMeasurementCollection(pvrMeasurements);
                    Logger.Info($"Looking for violations...");
                    // Alarms are raised only in aggregated mode, for any record whose status flag
                    // or axle weight violation code is non-zero.
                    pvrMeasurements.ForEach(x =>
                    {
                        if (x.VehicleStatusFlag > 0 || x.AxleWeightViolationCode > 0)
                        {
                            // Passes the unit guid as text and the vehicle id, which is null when
                            // the record had an empty id. It also passes the status flag, the
                            // violation code wrapped in a one-element array, and the record's end
                            // time.
                            operationalAlarmService.SetOperationalAlarm(x.DetectionUnitGUID.ToString(), x.VehicleId, x.VehicleStatusFlag, new int[] { x.AxleWeightViolationCode }, x.MeasurementTime);
                        }
                    });
                }
            }
            if (binnedMeasurements.Any())
            {
                Logger.Info($"{binnedMeasurements.Count()} binned measurements found");
                // Binned samples are stamped with the window end, not with each record's own time.
                GetAndSendBinnedMeasurementCollection(binnedMeasurements, endPeriod);
            }
            // Only entries ending at or before the processed period's end are removed. Later
            // entries, including ones downloaded while this pass ran, stay in the cache for the
            // next period.
            lock (locker)
            {
                // Iterates over a snapshot, because removing items from the list while enumerating
                // that same list would throw.
                var periodProcessedMeasures = measurementsCache.ToList();
                foreach (var processedMeasure in periodProcessedMeasures)
                {
                    if (processedMeasure.MeasurementTime <= endPeriod)
                    {
                        measurementsCache.Remove(processedMeasure);
                    }
                }

            }
        }

        /// <summary>
        /// Each call overwrites all four collections with fresh results from the asset service, and
        /// nothing is merged with earlier values. A unit that the service stops returning vanishes
        /// from every lookup after the next call.
        /// </summary>
        private void GetDevices()
        {
            detectionUnitsCache = assetRetrieveService.GetNtcip1206DetectionUnits();
            detectorsCache = assetRetrieveService.GetNtcip1206Detectors();
            DCMConnectionValues = assetRetrieveService.GetSNMPConnectionValue();
            FTPConnectionValues = assetRetrieveService.GetFtpConnectionValue();
        }

        /// <summary>
        /// Builds one Measurement per vehicle record and attaches it to the detection unit itself,
        /// not to a detector. The sample value is the vehicle id string. Every collection goes to
        /// OutcomingQueue, and also to OutcomingQueueVehicleTag when that topic is set.
        /// </summary>
        private void ProcessPVRMeasurementNotAggregated(List<MeasurementDB> groupedMeasures)
        {
            foreach (var detectionUnitGUID in groupedMeasures.Select(m => m.DetectionUnitGUID).ToList().Distinct())
            {
                // Guid.ToString() gives lower-case hyphenated text, so a match needs the stored
                // Uid in that same form. A Uid stored in upper case is never found here.
                var detectionUnit = detectionUnitsCache.Where(du => du.Uid == detectionUnitGUID.ToString()).FirstOrDefault();
                if (detectionUnit == null)
                {
                    Logger.Warn($"DetectionUnitId {detectionUnitGUID} +  not found");
                    continue;
                }

                var measurements = new List<Measurement>();
                groupedMeasures.Where(m => m.DetectionUnitGUID == detectionUnitGUID).ToList().ForEach(measure =>
                {
                    // MeasurementTime is the moment of sending. The vehicle's own time goes in
                    // SampleTime.
                    var measurement = new Measurement()
                    {
                        AssociatedAsset = detectionUnit.Uid,
                        MeasurementTime = Clock.Now,
                        Samples = new List<Sample>(),
                        Type = MeasurementType.Sampled
                    };
                    var sampleVolume = new Sample()
                    {
                        Origin = new DataSource()
                        {
                            Owner = nameof(ServiceType.Ntcip1206),
                            Type = DataSourceType.Estimated
                        },
                        SampleTime = measure.LocalControllerTime,
                        Value = measure.VehicleId,
                        Period = getMeasuresInterval,
                        Type = new SampleTypeInfo()
                        {
                            Type = SampleType.NotSet,
                            Unit = SampleUnitType.NotSet
                        },
                        Accuracy = 100
                    };
                    measurement.Samples.AddRange(new List<Sample> { sampleVolume });
                    measurements.Add(measurement);
                });

                if (measurements.Any())
                {
                    var measurementCollection = new MeasurementCollection(measurements);

                    Logger.Info($"Sending PVR measures of detectionunitid {detectionUnitGUID} to topic {config.OutcomingQueue}");
                    if (measurementCollection.Items.Count > 0)
                    {
                        if (!messageBroker.Send(config.OutcomingQueue, measurementCollection))
                        {
                            Logger.Warn("Error in sending measures to message broker topic " + config.OutcomingQueue);
                        }
                        // The same collection object is sent to both topics. A failed send is only
                        // logged: the records are still removed from the cache at the end of the
                        // tick and are not sent again.
                        if (!string.IsNullOrEmpty(config.OutcomingQueueVehicleTag))
                        {
                            Logger.Info($"Sending PVR measures of detectionunitid {detectionUnitGUID} to topic {config.OutcomingQueueVehicleTag}");
                            if (!messageBroker.Send(config.OutcomingQueueVehicleTag, measurementCollection))
                            {
                                Logger.Warn("Error in sending measures to message broker topic " + config.OutcomingQueueVehicleTag);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For each unit, records without classification yield one volume sample per array, and
        /// classified records yield one classification entry per class. The detector for an array
        /// is the one whose ExternalId is the unit's ExternalId, a hyphen and the array number. For
        /// example, unit "DU7" and array 2 give "DU7-2". Arrays with no such detector are dropped.
        /// </summary>
        private void GetAndSendBinnedMeasurementCollection(List<MeasurementDB> groupedMeasures, DateTime measurementTime)
        {
            foreach (var detectionUnitGUID in groupedMeasures.Select(m => m.DetectionUnitGUID).ToList().Distinct())
            {
                var detectionUnit = detectionUnitsCache.Where(du => du.Uid == detectionUnitGUID.ToString()).FirstOrDefault();
                if (detectionUnit == null)
                {
                    continue;
                }

                // ClassificationEnabled was set at decode time, from whether the matched filter
                // entry had length filters.
                var nonVehicleClassMeasures = groupedMeasures.Where(m => m.DetectionUnitGUID == detectionUnitGUID && !m.ClassificationEnabled).ToList();
                var vehicleClassMeasures = groupedMeasures.Where(m => m.DetectionUnitGUID == detectionUnitGUID && m.ClassificationEnabled).ToList();
                
                var measurements = new List<Measurement>();
                foreach (var arrayNumber in nonVehicleClassMeasures.Select(m => m.ArrayNum).ToList().Distinct())
                {
                    // The detectors cache is keyed by the lower-case unit GUID. A unit with no
                    // entry finds no detector.
                    var detector = detectorsCache.GetValueOrDefault(detectionUnitGUID.ToString().ToLower())?.Where(d =>
                       d.ExternalId == $"{detectionUnit.ExternalId}-{arrayNumber}")?.FirstOrDefault();
                    if (detector != null)
                    {
                        var measurement = new Measurement()
                        {
                            AssociatedAsset = detector.Uid,
                            MeasurementTime = Clock.Now,
                            Samples = new List<Sample>(),
                            Type = MeasurementType.Sampled
                        };
                        measurement.Samples.AddRange(new List<Sample> {
                            GetVolumeSample(measurementTime, nonVehicleClassMeasures.Where(m => m.ArrayNum == arrayNumber).Sum(m => m.TotalVehiclesCount))
                        });
                        measurements.Add(measurement);
                    }
                }
                foreach (var arrayNumber in vehicleClassMeasures.Select(m => m.ArrayNum).ToList().Distinct())
                {
                    // Uses the same detector lookup as above, keyed by the lower-case unit guid
                    // and the "ExternalId-array" form.
                    var detector = detectorsCache.GetValueOrDefault(detectionUnitGUID.ToString().ToLower())?.Where(d =>
                           d.ExternalId == $"{detectionUnit.ExternalId}-{arrayNumber}")?.FirstOrDefault();
                    if (detector != null)
                    {
                        var measurement = new Measurement()
                        {
                            AssociatedAsset = detector?.Uid,
                            MeasurementTime = Clock.Now,
                            Classifications = new List<MeasurementClassificationData>(),
                            Type = MeasurementType.Sampled
                        };
                        // At most maxNumClasses classes are sent, even if the detection unit lists
                        // more classifications.
                        for (int measurementClass = 0; measurementClass < detectionUnit.MeasurementClassifications.Count && measurementClass < maxNumClasses; measurementClass++)
                        {
                            var measurementClassificationData = new MeasurementClassificationData()
                            {
                                UId = detectionUnit.MeasurementClassifications[measurementClass],
                                Samples = new List<Sample>()
                            };

                            // Reads the ClassNCount property by name, so this only works while
                            // MeasurementDB exposes Class1Count up to Class6Count. The class index
                            // is zero-based and the properties are one-based.
                            var classSum = (double)vehicleClassMeasures.Where(m => m.ArrayNum == arrayNumber).Sum(m => (int)m.GetType().GetProperty($"Class{measurementClass + 1}Count").GetValue(m));
                            // Period is fixed at 300 whatever the study interval, and the sample
                            // time is the window end passed in by the caller.
                            var sampleVolume = new Sample()
                            {
                                SampleTime = measurementTime,
                                Value = classSum,
                                Period = 300,
                                Type = new SampleTypeInfo()
                                {
                                    Type = SampleType.VehiclesTotal,
                                    Unit = SampleUnitType.NrOfVehicles
                                },
                                Accuracy = 100
                            };
                            measurementClassificationData.Samples.AddRange(new List<Sample> { sampleVolume });
                            measurement.Classifications.Add(measurementClassificationData);
                        }
                        measurements.Add(measurement);
                    }
                }
                if (measurements.Any())
                {
                    var measurementCollection = new MeasurementCollection(measurements);

                    Logger.Info($"Sending binned measures of detectionunitid {detectionUnitGUID} to topic {config.OutcomingQueue}");
                    if (measurementCollection.Items.Count > 0)
                    {
                        if (!messageBroker.Send(config.OutcomingQueue, measurementCollection))
                        {
                            Logger.Warn("Error in sending measures to message broker topic " + config.OutcomingQueue);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For each unit and each matching detector, this adds up to two measurements. The first
        /// carries the array's vehicle count and mean speed. The second carries one classification
        /// per class of the unit, with count, mean speed and mean weight, or zeros for classes
        /// without records. Each unit's collection is sent as one message.
        /// </summary>
        private void GetAndSendPVRMeasurementCollection(List<MeasurementDB> groupedMeasures)
        {
            foreach (var detectionUnitGUID in groupedMeasures.Select(m => m.DetectionUnitGUID).ToList().Distinct())
            {
                var detectionUnit = detectionUnitsCache.Where(du => du.Uid == detectionUnitGUID.ToString()).FirstOrDefault();
                if (detectionUnit == null)
                {
                    continue;
                }

                var measurements = new List<Measurement>();
                // Narrowed to this unit once, and the loops below filter it further by array and
                // class.
                var measuresPerDet = groupedMeasures.Where(m => m.DetectionUnitGUID == detectionUnitGUID).ToList();
                // Array numbers are taken from all units in the group, not just this one. The
                // detector lookup drops any that don't match this unit's external id.
                foreach (var arrayNumber in groupedMeasures.Select(m => m.ArrayNum).ToList().Distinct())
                {
                    var detector = detectorsCache.GetValueOrDefault(detectionUnitGUID.ToString().ToLower())?.Where(d =>
                    d.ExternalId == $"{detectionUnit.ExternalId}-{arrayNumber}")?.FirstOrDefault();

                    if (detector != null)
                    {
                        // PVR records whose class index falls outside the unit's classification
                        // list are left out of the per-array totals.
                        var measuresPerArray = measuresPerDet.Where(m => m.ArrayNum == arrayNumber && m.Class < detectionUnit.MeasurementClassifications.Count).ToList();

                        if (measuresPerArray.Any())
                        {
                            // The first record's end time stands in for the whole array. Which
                            // record comes first depends on the order in which records entered the
                            // cache.
                            var measurmentTime = measuresPerArray.FirstOrDefault().MeasurementTime;
                            var measurement = new Measurement()
                            {
                                AssociatedAsset = detector.Uid,
                                MeasurementTime = Clock.Now,
                                Samples = new List<Sample>(),
                                Type = MeasurementType.Sampled
                            };
                            measurement.Samples.AddRange(new List<Sample> {
                               GetVolumeSample(measurmentTime, measuresPerArray.Count),
                               GetSpeedSample(measurmentTime, Math.Round(measuresPerArray.Select(m => m.Speed).Average() * 0.036, 2, MidpointRounding.AwayFromZero))
                            });
                            measurements.Add(measurement);
                        }
                    }
                }

                // Walks the same array numbers as the totals loop above. A matched detector always
                // adds a measurement here, even when no filler classes are added.
                foreach (var arrayNumber in groupedMeasures.Select(m => m.ArrayNum).ToList().Distinct())
                {
                    var detector = detectorsCache.GetValueOrDefault(detectionUnitGUID.ToString().ToLower())?.Where(d =>
                       d.ExternalId == $"{detectionUnit.ExternalId}-{arrayNumber}")?.FirstOrDefault();
                    if (detector != null)
                    {
                        var measurement = new Measurement()
                        {
                            AssociatedAsset = detector?.Uid,
                            MeasurementTime = Clock.Now,
                            Classifications = new List<MeasurementClassificationData>(),
                            Type = MeasurementType.Sampled
                        };
                        // Despite its name, this list collects the classes that did have records.
                        // The loop below uses it to add zero-valued samples for every other class,
                        // so each detector reports every classification.
                        var emptyClassifications = new List<int>();
                        // Unlike the binned path, this loop is not capped at maxNumClasses. It
                        // covers every classification the unit lists.
                        for (var measurementClass = 0; measurementClass < detectionUnit.MeasurementClassifications.Count; measurementClass++)
                        {
                            var measurementClassificationData = new MeasurementClassificationData()
                            {
                                UId = detectionUnit.MeasurementClassifications[measurementClass],
                                Samples = new List<Sample>()
                            };

                            // The decoded Class field is compared directly with the zero-based
                            // list index, so class 0 maps to the first classification uid.
                            var classMeasures = measuresPerDet.Where(m => m.ArrayNum == arrayNumber && m.Class == measurementClass).ToList();
                            if (classMeasures.Any())
                            {
                                emptyClassifications.Add(measurementClass);
                                var measurmentTime = classMeasures.FirstOrDefault().MeasurementTime;
                                measurementClassificationData.Samples.AddRange(new List<Sample>
                                {
                                    GetVolumeSample(measurmentTime, (double)classMeasures.Count),
                                    GetSpeedSample(measurmentTime, Math.Round(classMeasures.Select(m => m.Speed).Average() * 0.036, 2, MidpointRounding.AwayFromZero)),
                                    GetWeigtSample(measurmentTime, Math.Round(classMeasures.Select(m => m.TotalGrossWeight).Average(), 2, MidpointRounding.AwayFromZero))
                                });
                                measurement.Classifications.Add(measurementClassificationData);
                            }
                        }
                        // The zero-filled classes borrow the time of the array's first record. If
                        // the array has no records in this group, no filler classes are added.
                        var measurmentTimeToConsider = measuresPerDet.Where(m => m.ArrayNum == arrayNumber)?.FirstOrDefault()?.MeasurementTime;
                        if (measurmentTimeToConsider.HasValue)
                        {
                            // Filler classes are appended after the classes that had data, so the
                            // list is not in class order. For example, with four classes and data
                            // only in classes 1 and 3, the order is 1, 3, 0, 2.
                            foreach (var measure in Enumerable.Range(0, detectionUnit.MeasurementClassifications.Count))
                            {
                                if (!emptyClassifications.Contains(measure))
                                {
                                    var measurementClassificationData = new MeasurementClassificationData()
                                    {
                                        UId = detectionUnit.MeasurementClassifications[measure],
                                        Samples = GetEmptyPVRSamples(measurmentTimeToConsider.Value)
                                    };
                                    measurement.Classifications.Add(measurementClassificationData);
                                }
                            }
                        }

                        measurements.Add(measurement);
                    }
                }

                if (measurements.Any())
                {
                    var measurementCollection = new MeasurementCollection(measurements);

                    Logger.Info($"Sending PVR measures of detectionunitid {detectionUnitGUID} to topic {config.OutcomingQueue}");
                    if (measurementCollection.Items.Count > 0)
                    {
                        if (!messageBroker.Send(config.OutcomingQueue, measurementCollection))
                        {
                            Logger.Warn("Error in sending measures to message broker topic " + config.OutcomingQueue);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The value is boxed as object, and callers pass either int or double. Period is fixed at
        /// 300 and Accuracy at 100, as in the speed and weight builders below.
        /// </summary>
        private Sample GetVolumeSample(DateTime measurementTime, object value)
        {
            return new Sample()
            {
                SampleTime = measurementTime,
                Value = value,
                Period = 300,
                Type = new SampleTypeInfo()
                {
                    Type = SampleType.VehiclesTotal,
                    Unit = SampleUnitType.NrOfVehicles
                },
                Accuracy = 100
            };
        }

        /// <summary>
        /// Has the same shape as the volume sample, but with mean-speed type and unit.
        /// </summary>
        private Sample GetSpeedSample(DateTime measurementTime, object value)
        {
            return new Sample()
            {
                SampleTime = measurementTime,
                Value = value,
                Period = 300,
                Type = new SampleTypeInfo()
                {
                    Type = SampleType.SpeedMean,
                    Unit = SampleUnitType.KilometersPerHour
                },
                Accuracy = 100
            };
        }

        /// <summary>
        /// Has the same shape as the volume sample, but with mean-weight type and unit.
        /// </summary>
        private Sample GetWeigtSample(DateTime measurementTime, object value)
        {
            return new Sample()
            {
                SampleTime = measurementTime,
                Value = value,
                Period = 300,
                Type = new SampleTypeInfo()
                {
                    Type = SampleType.WeightMean,
                    Unit = SampleUnitType.Tonnes
                },
                Accuracy = 100
            };
        }

        /// <summary>
        /// Used for classes that have no records, so the detector still reports volume, speed and
        /// weight. All three are double zero.
        /// </summary>
        private List<Sample> GetEmptyPVRSamples(DateTime measurementTime)
        {
            return new List<Sample> {
               GetVolumeSample(measurementTime, (double)0),
               GetSpeedSample(measurementTime, (double)0),
               GetWeigtSample(measurementTime, (double)0)
            };
        }


        #region SNMP and FTP Download
        /// <summary>
        /// One pass of a download timer. It finds its slice of units, connects once per unit,
        /// downloads each file not already recorded, decodes rows by study type, appends the
        /// records to the shared cache and marks the file. Any exception the inner handlers don't
        /// catch ends the whole pass, and the next tick starts over.
        /// </summary>
        private void GetMeasuresFromDevices(object _timerIndex)
        {
            // The state object is the loop index that ExecuteAsync passed to
            // TimerFactory.CreateInstance.
            int timerIndex = (int)_timerIndex;
            Logger.Info($"[Timer {timerIndex}] - {nameof(GetMeasuresFromDevices)} - Start");
            try
            {
                IFileUtility fileUtility = new FileUtility();
                // The download timers can fire before GetDevices has run. Returning here leaves
                // the work for a later tick, and the finally block still logs the end.
                if (DCMConnectionValues == null || !DCMConnectionValues.Any())
                {
                    return;
                }

                int totalConfigurations = this.DCMConnectionValues.Count();
                #region configuration matching
                // Splits the connection entries into five slices, one per download timer, each of
                // ceil(count / 5) entries, with timer 4 taking whatever remains. Example: 12
                // entries gives slices of 3, so timers 0 to 3 take 3 each and timer 4 takes 12 -
                // 3*4 = 0.
                var localConfigurationForThisIndex = DCMConnectionValues.Skip(timerIndex * ((int)Math.Ceiling(totalConfigurations / 5f))).Take(timerIndex == 4 ? totalConfigurations - (((int)Math.Ceiling(totalConfigurations / 5f)) * 4) : (int)Math.Ceiling(totalConfigurations / 5f));

                #endregion
                // Slices are taken by position in the dictionary's enumeration order. Adding or
                // removing a unit can therefore move other units to a different timer from one
                // tick to the next.
                foreach (var item in localConfigurationForThisIndex)
                {
                    lock (downloadedPathLocker)
                    {
                        // Creating the entry here lets CheckIfAlreadyDownloaded and
                        // SetFileAsDownloaded index the dictionary without a key check.
                        if (!detectionUnitToDownloadedPath.ContainsKey(item.Key))
                        {
                            detectionUnitToDownloadedPath[item.Key] = new LinkedList<string>();
                        }
                    }

                    var detectionUnit = detectionUnitsCache.Where(du => du.Uid == item.Key).FirstOrDefault();
                    if (detectionUnit == null)
                    {
                        Logger.Info($"[Timer {timerIndex}] Detection Unit {item.Key} not loaded in cache - skipping...");
                        continue;
                    }
                    // The list of remote paths comes from the unit's asset data. An empty or null
                    // list skips the unit without opening a connection.
                    var filePaths = detectionUnit.GetFilesToBeDownloaded();
                    if (filePaths == null || !filePaths.Any())
                    {
                        Logger.Info($"[Timer {timerIndex}] No files found to be downloaded");
                        continue;
                    }

                    Logger.Info($"[Timer {timerIndex}] Initializing FTP connection");
                    // FTPConnectionValues is indexed with the same key as the SNMP entries. A
                    // missing key throws KeyNotFoundException, which the outer catch handles, so
                    // the rest of this timer's slice is skipped on this pass.
                    var connectionParameter = new FtpConnection()
                    {
                        Url = FTPConnectionValues[item.Key].Host,
                        Username = FTPConnectionValues[item.Key].Username,
                        Password = FTPConnectionValues[item.Key].Password,
                        Port = FTPConnectionValues[item.Key].Port
                    };

                    try
                    {
                        // Port 22 selects SFTP and any other port selects plain FTP. DownloadFile
                        // makes the same choice, so both must stay in step.
                        if (connectionParameter.Port == 22)
                        {
                            sFtpClients[timerIndex].Connect(connectionParameter, 5000);
                        }
                        else
                        {
                            ftpClients[timerIndex].Connect(connectionParameter, 5000);
                        }
                    }
                    catch (Exception exc)
                    {
                        // A unit that can't be reached is skipped until the next tick. Its files
                        // are not marked as downloaded, so they are tried again then.
                        Logger.Info($"[Timer {timerIndex}] Unable to establish the FTP connection with parameters [Url: {connectionParameter.Url}, Username: {connectionParameter.Username}], raised exception: {exc}");
                        continue;
                    }

                    foreach (string filePath in filePaths)
                    {
                        if (!CheckIfAlreadyDownloaded(item.Key, filePath))
                        {
                            byte[] fileContent;
                            // Returns null on any download error. The file stays unmarked, so the
                            // next tick tries it again.
                            fileContent = DownloadFile(timerIndex, connectionParameter, filePath);
                            if (fileContent != null)
                            {
                                // The raw file is logged before decoding, so a file that fails to
                                // decode is still written out.
                                LogFileContent(item.Key, fileContent, fileUtility);
                                Logger.Info($"[Timer {timerIndex}] The file {filePath} has been downloaded from device {item.Value.Host} ({fileContent.Length} total bytes)");
                                // Each row of the decoded table describes one study block of the
                                // file, with its study number and its start and end times.
                                var dcmDataTable = fileUtility.DecodeBERFile(fileContent);
                                List<MeasurementDB> decodedMeasures = new List<MeasurementDB>();
                                foreach (var element in dcmDataTable)
                                {
                                    #region new content
                                    // Asks the device over SNMP for the study type that belongs to
                                    // the row's study number. This is one request per row.
                                    int studyType = snmpClients[timerIndex].GetStudyType(item.Value, element.dcmDSStudyNum);
                                    if (studyType == (int)SampleStudyType.PVR)
                                    {
                                        decodedMeasures.AddRange(GetPVRDecodedMeasures(timerIndex, detectionUnit, item.Value, element, studyType));
                                    }
                                    else if (studyType == (int)SampleStudyType.Binned)
                                    {
                                        #region Check desired bins configuration
                                        // Filter configuration is fetched over SNMP once per host
                                        // and then reused. GetDesiredBinnedStudyNum needs it to
                                        // be present.
                                        GetBinsFilterConfigurations(timerIndex, item.Value);
                                        int[] studyNums = GetDesiredBinnedStudyNum(timerIndex, item.Value);
                                        // Binned rows count only when their study number matches
                                        // one of the host's configured filter entries. All other
                                        // binned rows are dropped.
                                        if (studyNums != null && studyNums.Contains(element.dcmDSStudyNum))
                                        {
                                            // The row's own study number selects which filter
                                            // entry decides the bin layout.
                                            decodedMeasures.AddRange(GetBinnedDecodedMeasures(detectionUnit, item.Value, element, element.dcmDSStudyNum, studyType));
                                        }
                                        #endregion
                                    }
                                    #endregion
                                }
                                // All records decoded from one file share one sequence group id.
                                var sequenceGroupGUID = Guid.NewGuid();
                                // Records from one file are tagged with one shared group id.
                                // Records from the next file get a new id.
                                decodedMeasures.ForEach(m => m.SequenceGroupGUID = sequenceGroupGUID);
                                Logger.Info($"[Timer {timerIndex}] {filePath} A total of {decodedMeasures.Count} measures have been retrieved - saving on local DB");
                                // The same lock guards the copy and the trim in OnTimerElapsed, so
                                // that tick sees either all of a file's records or none of them.
                                lock (locker)
                                {
                                    measurementsCache.AddRange(decodedMeasures);
                                }
                                // The file is marked only after its records are in the cache. A
                                // failed download, which returns null, is retried on the next
                                // tick.
                                SetFileAsDownloaded(item.Key, filePath);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Warn(e);
            }
            finally
            {
                Logger.Info($"[Timer {timerIndex}] - {nameof(GetMeasuresFromDevices)} - End");
            }
        }

        /// <summary>
        /// Adds an array-only entry, and also a second entry with the length filters when length
        /// filters exist. Each entry is later matched to its own study number.
        /// </summary>
        private void GetBinsFilterConfigurations(int timerIndex, ISnmpClientConfiguration value)
        {
            // Runs at most once per host while an entry exists for it. Later calls reuse the
            // queued entries and make no SNMP request.
            if (!binsFilterConfigurations.Any(c => c.IPAddress == value.Host))
            {
                var table = snmpClients[timerIndex].GetBinnedFilterConfiguration(value);
                // Filter rows are split by their bin heading. The first group fills dcmIOAMArrNum,
                // the second fills dcmVehicleLength, and rows with any other heading are ignored.
                var dcmBinnedFilterDefTableInstance = table.Where(f => f.dcmBinHeading == "1.3.6.1.4.1.1206.4.2.9.4.9.1.1").ToList();
                var dcmBinnedFilterDefTableSpeed = table.Where(f => f.dcmBinHeading == "1.3.6.1.4.1.1206.4.2.9.1.8").ToList();

                binsFilterConfigurations.Enqueue(new BinFiltersConfiguration
                {
                    IPAddress = value.Host,
                    dcmIOAMArrNum = dcmBinnedFilterDefTableInstance.Select(f => f.dcmBFDBinnedFilterNum).ToArray(),
                    dcmVehicleLength = new int[0]
                });
                Logger.Info($"Retrieved bins filters configuration for IP Address {value.Host}: " +
                    $"[dcmIOAMArrNum: {string.Join(",", dcmBinnedFilterDefTableInstance.Select(f => f.dcmBFDBinnedFilterNum))}]");

                // Both entries carry the same array filters. Only the second one adds the length
                // filters.
                if (dcmBinnedFilterDefTableSpeed.Any())
                {
                    binsFilterConfigurations.Enqueue(new BinFiltersConfiguration
                    {
                        IPAddress = value.Host,
                        dcmIOAMArrNum = dcmBinnedFilterDefTableInstance.Select(f => f.dcmBFDBinnedFilterNum).ToArray(),
                        dcmVehicleLength = dcmBinnedFilterDefTableSpeed.Select(f => f.dcmBFDBinnedFilterNum).ToArray()
                    });
                }

                Logger.Info($"Retrieved bins filters configuration for IP Address {value.Host}: " +
                    $"[dcmIOAMArrNum: {string.Join(",", dcmBinnedFilterDefTableInstance.Select(f => f.dcmBFDBinnedFilterNum))}] " +
                    $"[dcmVehicleLength: {string.Join(",", dcmBinnedFilterDefTableSpeed.Select(f => f.dcmBFDBinnedFilterNum))}]");
            }
        }

        /// <summary>
        /// Reads the list under downloadedPathLocker, since other timers add units to the dictionary under it.
        /// </summary>
        private bool CheckIfAlreadyDownloaded(string duUid, string filePath)
        {
            lock (downloadedPathLocker)
            {
                if (detectionUnitToDownloadedPath[duUid].Any(x => x == filePath))
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Keeps at most the five most recent paths per unit. This covers the three candidates with
        /// margin, so the same file is not fetched twice while the list stays small.
        /// </summary>
        private void SetFileAsDownloaded(string duUid, string filePath)
        {
            lock (downloadedPathLocker)
            {

                // The newest path goes to the head. On the sixth add the oldest path at the tail
                // is dropped, so five remain.
                detectionUnitToDownloadedPath[duUid].AddFirst(filePath);
                if (detectionUnitToDownloadedPath[duUid].Count == 6)
                {
                    detectionUnitToDownloadedPath[duUid].RemoveLast();
                }
            }
        }

        /// <summary>
        /// Must use the same protocol choice as the Connect call, because it downloads through the
        /// client that timer just connected.
        /// </summary>
        private byte[] DownloadFile(int clientIndex, FtpConnection connectionParameter, string filePath)
        {
            byte[] fileContent = null;
            try
            {
                if (connectionParameter.Port == 22)
                {
                    fileContent = sFtpClients[clientIndex].Download<byte[]>(filePath);
                }
                else
                {
                    fileContent = ftpClients[clientIndex].Download<byte[]>(filePath);
                }
            }
            catch (Exception exc)
            {
                // A failed download is logged at info level, and the method then returns null.
                Logger.Info($"Cannot download file {filePath} from host {connectionParameter.Url}: {exc.Message}");
            }
            return fileContent;

        }


        private bool GetFilesToBeDownloadedOrdering(Asset detectionUnit)
        {
            // Only a parameter with a non-null value counts, so a null value is treated the same
            // as no parameter.
            var Ntcip1206FilesOrderingDescending = detectionUnit.Parameters.FirstOrDefault(p => p.Key == "NTCIP1206_FILES_ORDERING" && p.Value != null);
            if (Ntcip1206FilesOrderingDescending == null)
            {
                // Treated as descending when the parameter is absent or null.
                return true;    // default: Descending
            }

            // The comparison is exact, so "descending" or any other text gives false.
            return Ntcip1206FilesOrderingDescending.Value.ToString() == "Descending";   // true in Descending order, false in Ascending order
        }

        /// <summary>
        /// Returns one study number per filter entry of the host, in queue order. Study numbers
        /// found by a search are stored on the entries and reused on later calls.
        /// </summary>
        private int[] GetDesiredBinnedStudyNum(int timerIndex, ISnmpClientConfiguration configuration)
        {
            // The array-only entry comes before the entry with length filters, because
            // GetBinsFilterConfigurations enqueues them in that order.
            var binFiltersConfiguration = binsFilterConfigurations.Where(d => d.IPAddress == configuration.Host).ToList();
            if (!binFiltersConfiguration.Any())
            {
                Logger.Warn("GetDesiredBinnedStudyNum - Device " + configuration.Host + " not found in bins configuration");
                return null;
            }

            // Reuses study numbers once every entry has one. Otherwise it searches the study
            // configuration table over SNMP.
            if (binFiltersConfiguration.All(c => c.studyNum != default))
            {
                return binFiltersConfiguration.Select(c => c.studyNum).ToArray();
            }

            // Sized to the entry count, so each matched entry fills one slot in order.
            int[] studyNums = new int[binFiltersConfiguration.Count()];
            // The study configuration table is read over SNMP again on each call until every entry
            // has a study number.
            var tables = snmpClients[timerIndex].GetTable(configuration, typeof(DcmBinSCTable));
            int index = 0;
            foreach (var binFilterConfigurationTable in binFiltersConfiguration)
            {
                // Candidate study numbers are tried in the order they first appear in the table.
                foreach (var studyNum in tables.Select(s => ((DcmBinSCTable)s).dcmBSCStudyNum).Distinct())
                {
                    // A study matches an entry when its filter count equals the array plus length
                    // filter counts and it contains every one of those filters. The first match
                    // wins.
                    if (tables.Where(s => ((DcmBinSCTable)s).dcmBSCStudyNum == studyNum).Count() == binFilterConfigurationTable.dcmIOAMArrNum.Length + binFilterConfigurationTable.dcmVehicleLength.Length)
                    {
                        bool missingBinFlag = false;
                        // Example: an entry with arrays {1,2} and lengths {5,6,7} needs a study
                        // with exactly five rows whose filters include 1, 2, 5, 6 and 7. The
                        // array-only entry needs two rows, so the two entries match different
                        // studies.
                        foreach (var arrayNumFilter in binFilterConfigurationTable.dcmIOAMArrNum)
                        {
                            if (!tables.Any(s => ((DcmBinSCTable)s).dcmBSCFilterNum == arrayNumFilter && ((DcmBinSCTable)s).dcmBSCStudyNum == studyNum))
                            {
                                missingBinFlag = true;
                            }
                        }
                        if (!missingBinFlag)
                        {
                            foreach (var dcmVehicleLengthFilter in binFilterConfigurationTable.dcmVehicleLength)
                            {
                                if (!tables.Any(s => ((DcmBinSCTable)s).dcmBSCFilterNum == dcmVehicleLengthFilter && ((DcmBinSCTable)s).dcmBSCStudyNum == studyNum))
                                {
                                    missingBinFlag = true;
                                }
                            }
                            if (!missingBinFlag)
                            {
                                // Stored on the queued object itself, so the All check at the top
                                // finds it on the next call.
                                binFilterConfigurationTable.studyNum = studyNum;
                                break;
                            }

                        }
                    }
                }
                // Returns null if any entry finds no matching study, so binned data for that host
                // is skipped on this pass.
                if (binFilterConfigurationTable.studyNum == 0)
                {
                    Logger.Warn("GetDesiredBinnedStudyNum - Device " + configuration.Host + " - Desired study not found in table DcmBinSCTable");
                    return null;
                }
                else
                {
                    studyNums[index++] = binFilterConfigurationTable.studyNum;
                }
            }

            return studyNums;

        }

        /// <summary>
        /// Decodes one binned row into one MeasurementDB per array. The filter entry whose study
        /// matches the row decides how many bins to expect and whether per-class counts or a plain
        /// total are filled.
        /// </summary>
        private List<MeasurementDB> GetBinnedDecodedMeasures(Asset detectionUnit, ISnmpClientConfiguration configuration, DcmDataStructureTable dcmDataStructureTable, int studyNum, int studyType)
        {
            var measurements = new List<MeasurementDB>();
            IFileUtility fileUtility = new FileUtility();
            // Returns an empty list when no entry has this study number, for example when the
            // study search has not matched yet.
            var binnedFilterConfiguration = binsFilterConfigurations.Where(d => d.IPAddress == configuration.Host && d.studyNum == studyNum).FirstOrDefault();
            if (binnedFilterConfiguration == null)
            {
                Logger.Warn("GetBinnedDecodedMeasures - Device " + configuration.Host + " - Desired study not found");
                return measurements;
            }
            // When no length filters are configured each array contributes one bin, so the
            // expected count is the array count times max(1, length filter count). Example: 4
            // arrays and 3 lengths gives 12 bins, and 4 arrays with no lengths gives 4.
            var totalExpectedBins = binnedFilterConfiguration.dcmIOAMArrNum.Length * (binnedFilterConfiguration.dcmVehicleLength.Length == 0 ? 1 : binnedFilterConfiguration.dcmVehicleLength.Length);
            // The decoder receives the expected bin count and returns a list of values indexed by
            // bin position.
            var decodedData = fileUtility.GetBinnedDataDecoding(totalExpectedBins, dcmDataStructureTable);

            #region parsing
            bool isGMT = GetStudyTimeInUTCParameter(detectionUnit);
            // ArrayNum is the 1-based position in the filter list, not the filter number. For
            // example, filters {3,7} give ArrayNum 1 and 2.
            for (int i = 1; i <= binnedFilterConfiguration.dcmIOAMArrNum.Length; i++)
            {
                var measurement = new MeasurementDB
                {
                    ArrayNum = i,
                    ClassificationEnabled = binnedFilterConfiguration.dcmVehicleLength.Length != 0,
                    MeasurementTime = isGMT ? dcmDataStructureTable.dcmEndTime.ToLocalTime() : dcmDataStructureTable.dcmEndTime,
                    StartMeasurementTime = isGMT ? dcmDataStructureTable.dcmStartTime.ToLocalTime() : dcmDataStructureTable.dcmStartTime,
                    DetectionUnitGUID = Guid.Parse(detectionUnit.Uid),
                    StudyType = studyType
                };
                for (int j = 1; j <= binnedFilterConfiguration.dcmVehicleLength.Length; j++)
                {
                    // Bins are read filter-major: class j of array i sits at index (i - 1) +
                    // arrayCount * (j - 1). Example: with 4 arrays, class 2 of array 3 is
                    // decodedData[2 + 4] = decodedData[6].
                    measurement.GetType().GetProperty($"Class{j}Count").SetValue(measurement, decodedData[i - 1 + (binnedFilterConfiguration.dcmIOAMArrNum.Length * (j - 1))]);
                }
                if (!measurement.ClassificationEnabled)
                {
                    // Without classification the first arrayCount values are the per-array totals,
                    // and the Class counts stay unset.
                    measurement.TotalVehiclesCount = decodedData[i - 1];
                }
                measurements.Add(measurement);
            }
            #endregion

            return measurements;
        }

        /// <summary>
        /// Decodes one PVR row into one MeasurementDB per vehicle record. The row is decoded with
        /// the host's PVR study configuration, and each decoded record is a dictionary from field
        /// identifier to a list of values. Fields that are absent keep their defaults of zero, null
        /// or DateTime.MinValue. A failed cast propagates to GetMeasuresFromDevices and ends that
        /// timer's pass.
        /// </summary>
        private List<MeasurementDB> GetPVRDecodedMeasures(int timerIndex, Asset detectionUnit, ISnmpClientConfiguration configuration, DcmDataStructureTable dcmDataStructureTable, int studyType)
        {
            #region Retrieving PVR Configuration
            // The PVR study configuration is read once per host and cached for the life of the
            // task. The timers share the cache, so it is a concurrent dictionary.
            if (!hostToPVRStudyConfigTable.ContainsKey(configuration.Host))
            {
                // The extra arguments pass 1000 and two column names to the SNMP table read.
                hostToPVRStudyConfigTable.TryAdd(configuration.Host,
                    snmpClients[timerIndex].GetTable(configuration, typeof(DcmPvrStudyConfigTable), 1000, "dcmPSCStudtNum", "dcmPvrParam"));
            }
            #endregion
            IFileUtility fileUtility = new FileUtility();
            // Every cached entry for the host is cast to DcmPvrStudyConfigTable before decoding.
            var dcmPVRTables = hostToPVRStudyConfigTable[configuration.Host].Cast<DcmPvrStudyConfigTable>().ToList();
            var decodedRecords = fileUtility.GetDataDecoding(dcmPVRTables, dcmDataStructureTable);

            List<MeasurementDB> measurements = new List<MeasurementDB>();
            #region parsing
            foreach (var measurement in decodedRecords)
            {
                MeasurementDB dbMeasure = new MeasurementDB();
                if (measurement.ContainsKey("1.3.6.1.4.1.1206.4.2.6.3.6"))
                {
                    // Scalar fields take the first value of their list.
                    dbMeasure.LocalControllerTime = (DateTime)measurement["1.3.6.1.4.1.1206.4.2.6.3.6"].First();
                }
                if (measurement.ContainsKey("1.3.6.1.4.1.1206.4.2.9.1.7"))
                {
                    dbMeasure.Speed = (int)measurement["1.3.6.1.4.1.1206.4.2.9.1.7"].First();
                }
                if (measurement.ContainsKey("1.3.6.1.4.1.1206.4.2.9.1.6"))
                {
                    dbMeasure.Class = (int)measurement["1.3.6.1.4.1.1206.4.2.9.1.6"].First();
                }
                if (measurement.ContainsKey("1.3.6.1.4.1.1206.4.2.9.4.9.1.1"))
                {
                    dbMeasure.ArrayNum = (int)measurement["1.3.6.1.4.1.1206.4.2.9.4.9.1.1"].First();
                }
                if (measurement.ContainsKey("1.3.6.1.4.1.1206.4.2.9.1.31"))
                {
                    dbMeasure.VehicleId = (string)measurement["1.3.6.1.4.1.1206.4.2.9.1.31"].First();
                    // An empty vehicle id is stored as null.
                    if (dbMeasure.VehicleId == string.Empty) dbMeasure.VehicleId = null;
                }

                // Gross weight is taken from the first source available: the total value, then the
                // sum of the values under 23, then the sums under 21 and 22 added together.
                if (measurement.ContainsKey("1.3.6.1.4.1.1206.4.2.9.1.25"))
                {
                    dbMeasure.TotalGrossWeight = (int)measurement["1.3.6.1.4.1.1206.4.2.9.1.25"].First();
                }
                else if (measurement.ContainsKey("1.3.6.1.4.1.1206.4.2.9.1.23"))
                {
                    // Example: values 3000 and 4000 under this field give a gross weight of 7000.
                    dbMeasure.TotalGrossWeight = measurement["1.3.6.1.4.1.1206.4.2.9.1.23"].ConvertAll(x => (int)x).Sum();
                }
                else if (measurement.ContainsKey("1.3.6.1.4.1.1206.4.2.9.1.21") && measurement.ContainsKey("1.3.6.1.4.1.1206.4.2.9.1.22"))
                {
                    dbMeasure.TotalGrossWeight = measurement["1.3.6.1.4.1.1206.4.2.9.1.21"].ConvertAll(x => (int)x).Sum() +
                        measurement["1.3.6.1.4.1.1206.4.2.9.1.22"].ConvertAll(x => (int)x).Sum();
                }

                if (measurement.ContainsKey("1.3.6.1.4.1.1206.4.2.9.1.27"))
                {
                    // A non-zero status flag here, or a non-zero violation code below, raises an
                    // operational alarm in OnTimerElapsed when aggregated mode is on.
                    dbMeasure.VehicleStatusFlag = (int)measurement["1.3.6.1.4.1.1206.4.2.9.1.27"].First();
                }

                if (measurement.ContainsKey("1.3.6.1.4.1.1206.4.2.9.1.28"))
                {
                    dbMeasure.AxleWeightViolationCode = (int)measurement["1.3.6.1.4.1.1206.4.2.9.1.28"].First();
                }

                // When the unit's StudyTimeInUTC parameter is true, the study times are converted
                // to local time. bool.Parse throws if the parameter is missing or not a boolean.
                bool isGMT = GetStudyTimeInUTCParameter(detectionUnit);
                dbMeasure.MeasurementTime = isGMT ? dcmDataStructureTable.dcmEndTime.ToLocalTime() : dcmDataStructureTable.dcmEndTime;
                dbMeasure.StartMeasurementTime = isGMT ? dcmDataStructureTable.dcmStartTime.ToLocalTime() : dcmDataStructureTable.dcmStartTime;
                // Guid.Parse throws when the unit's Uid is not a GUID, and that ends the timer's
                // pass.
                dbMeasure.DetectionUnitGUID = Guid.Parse(detectionUnit.Uid);
                dbMeasure.StudyType = studyType;

                measurements.Add(dbMeasure);
            }
            #endregion
            return measurements;
        }
        #endregion

        /// <summary>
        /// Writes the decoded file for a unit only when the LogData folder already exists. A file
        /// written in the same minute replaces the earlier one. Errors are logged and not passed
        /// on.
        /// </summary>
        private void LogFileContent(string duGuid, byte[] fileContent, IFileUtility fileUtility)
        {
            try
            {
                if (Directory.Exists("LogData"))
                {
                    if (!Directory.Exists("LogData/" + duGuid))
                    {
                        Directory.CreateDirectory("LogData/" + duGuid);
                    }
                    var decodedBER = fileUtility.GetDecodedBERFileAsString(fileContent);
                    // The name uses local time down to the minute. For example, a file written at
                    // 14:05 ends in -1405.txt, so several files in one minute overwrite each
                    // other.
                    File.WriteAllText($"LogData/{duGuid}/{DateTime.Now:yyyyMMdd-HHmm}.txt", decodedBER);
                }
            }
            catch (Exception e)
            {
                Logger.Warn($"Cannot log file data content: {e}");
            }
        }

        /// <summary>
        /// The first call sets the period to the last completed 300-second slot. After that,
        /// non-aggregated mode slides both ends by the measures interval, and aggregated mode moves
        /// to the next slot that starts at the previous end. Example: a first call at 10:07 gives
        /// 10:00 to 10:05, and the next aggregated call gives 10:05 to 10:10.
        /// </summary>
        private void SetPeriodToConsider()
        {
            #region get period consider
            if (PeriodToConsider[0] == DateTime.MinValue)
            {
                PeriodToConsider[1] = Clock.Now.RoundToPeriod(300).ToLocalTime();
                PeriodToConsider[0] = PeriodToConsider[1].SubtractSeconds(300).ToLocalTime();
            }
            else
            {
                if (notAggregatedData)
                {
                    // Example: with an interval of 60 seconds, 10:00 to 10:05 becomes 10:01 to
                    // 10:06. The window stays 300 seconds wide and slides by one interval per
                    // tick.
                    PeriodToConsider[0] = PeriodToConsider[0].AddSeconds(getMeasuresInterval);
                    PeriodToConsider[1] = PeriodToConsider[1].AddSeconds(getMeasuresInterval);

                }
                else
                {
                    // The new start is the previous end, so consecutive windows in aggregated mode
                    // neither overlap nor leave gaps.
                    PeriodToConsider[0] = PeriodToConsider[1];
                    // Rounds before adding, so the end lands back on a 300-second boundary even if
                    // the start drifted off one.
                    PeriodToConsider[1] = PeriodToConsider[0].RoundToPeriod(300).AddSeconds(300);
                }
            }
            #endregion
        }

        /// <summary>
        /// bool.Parse accepts "True" or "False" in any casing, with surrounding whitespace trimmed.
        /// The parameter is read again on every call.
        /// </summary>
        private bool GetStudyTimeInUTCParameter(Asset asset)
        {
            return bool.Parse(asset.GetParameterValue<AssetParameter, string>("NTCIP1206_StudyTimeInUTC"));
        }

        /// <summary>
        /// Base cleanup runs first. Then, only when disposing, the message broker received in the
        /// constructor is disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (disposing)
            {
                messageBroker?.Dispose();
            }
        }
    }
}
