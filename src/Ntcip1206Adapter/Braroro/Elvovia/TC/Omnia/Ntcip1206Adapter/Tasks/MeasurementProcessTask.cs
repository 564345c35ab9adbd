/*
 * A hosted service that, on each timer tick, reads stored measurement records that are not yet
 * processed and turns them into Measurement messages on the message broker. It then marks those
 * records processed. Records are split by study type. Binned records are summed per detector lane.
 * PVR records are either forwarded one per vehicle or grouped into Period-sized windows with
 * counts, average speed and per-class figures. The repositories, broker and detector cache are
 * shared by all ticks, and ExecuteAsync must start the timer before any OnTimerElapsed call
 * happens.
 */
namespace Braroro.Elvovia.TC.Omnia.Ntcip1206Adapter.Tasks
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Braroro.Elvovia.Libs.Net.Ftp;
    using Braroro.Elvovia.TC.Libs.Abstractions;
    using Braroro.Elvovia.TC.Libs.Abstractions.DataPersistence;
    using Braroro.Elvovia.TC.Libs.Abstractions.Extensions;
    using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
    using Braroro.Elvovia.TC.Libs.Abstractions.ServiceHosting;
    using Braroro.Elvovia.TC.Libs.Abstractions.SnmpClient;
    using Braroro.Elvovia.TC.Libs.DataModels;
    using Braroro.Elvovia.TC.Libs.Messaging;
    using Braroro.Elvovia.TC.Omnia.Ntcip1206Adapter.Config;
    using Braroro.Elvovia.TC.Omnia.Ntcip1206Adapter.DataModel;
    using Braroro.Elvovia.TC.Omnia.Ntcip1206Adapter.Logic;
    using Braroro.Elvovia.TC.Omnia.Ntcip1206Adapter.WorkerCache;
    using Braroro.Elvovia.TC.Omnia.Ntcip1206.Lib.Snmp.Model;

    public class MeasurementProcessTask : HostedServiceBase
    {
        /// <summary>
        /// Used both as the rounding period passed to RoundToPeriod and as the Period stamped on
        /// every sample built by NewSample and on binned classification samples.
        /// </summary>
        public const int Period = 300;

        private readonly IRepository<MeasurementDto> measurementDb;
        private readonly IRepository<OperationalAlarmDto> alarmDb;
        private readonly IMessageBroker messageBroker;
        private readonly IMeasurementProcessTaskConfig config;
        private readonly IDetectorsCache detectorsCache;

        public MeasurementProcessTask(
            IMessageBroker messageBroker,
            IRepository<MeasurementDto> measurementDb,
            IRepository<OperationalAlarmDto> alarmDb,
            IMeasurementProcessTaskConfig config,
            IDetectorsCache detectorsCache)
        {
            this.messageBroker = messageBroker ?? throw new ArgumentNullException(nameof(messageBroker));
            this.measurementDb = measurementDb ?? throw new ArgumentNullException(nameof(measurementDb));
            this.alarmDb = alarmDb ?? throw new ArgumentNullException(nameof(alarmDb));
            this.config = config ?? throw new ArgumentNullException(nameof(config));
            this.detectorsCache = detectorsCache ?? throw new ArgumentNullException(nameof(detectorsCache));
        }

        /// <summary>
        /// When the task is disabled, the broker is released and no timer is started, so
        /// OnTimerElapsed never runs.
        /// </summary>
        protected override Task ExecuteAsync(CancellationToken cancellationToken)
        {
            if (!this.config.Enabled)
            {
                this.messageBroker.Dispose();
                return Task.CompletedTask;
            }

            this.messageBroker.Name = this.GetType().Name;

            this.StartTimer(this.config.Timer);

            return Task.CompletedTask;
        }

        /// <summary>
        /// Order matters: the detector cache is reloaded first so the DU mapping read below
        /// reflects current configuration, and old records are cleaned before the query so they are
        /// not picked up.
        /// </summary>
        protected override void OnTimerElapsed(object state)
        {
            //// configuration update
            this.detectorsCache.LoadDetectionUnits();

            this.measurementDb.CleanOld();
            // The cut-off uses the configured GetMeasuresInterval in per-vehicle mode and the
            // fixed Period otherwise. Binned records are always processed with this value as their
            // sample time.
            var endPeriod = this.config.NotAggregatedData ? Clock.Now.RoundToPeriod(this.config.GetMeasuresInterval) : Clock.Now.RoundToPeriod(Period);

            // Records already flagged by SetProcessed are excluded, which is what keeps a record
            // from being sent twice across ticks.
            var measures = this.measurementDb.GetAll(m => m.EndTime <= endPeriod && !m.IsProcess).SetUtcKind();
            if (!measures.Any())
            {
                return;
            }

            var dus = this.detectorsCache.GetNtcip1206DetectionUnitsMapping();

            Logger.Info($"Retrieved {dus.Length} detection units from StatusMap");

            // Returning here leaves every record unflagged, so the same records are retried on the
            // next tick once detection units are available.
            if (!dus.Any())
            {
                return;
            }

            var binnedMeasurements = measures.Where(m => m.StudyType == StudyType.Binned).ToArray();

            if (binnedMeasurements.Any())
            {
                this.Process(binnedMeasurements, dus, endPeriod, this.ProcessBinnedMeasures);
            }

            var pvrMeasures = measures.Where(m => m.StudyType == StudyType.Pvr).ToArray();

            if (!pvrMeasures.Any())
            {
                return;
            }

            // The per-vehicle path returns before the alarm step, so operational alarms are only
            // raised in aggregated mode.
            if (this.config.NotAggregatedData)
            {
                this.Process(pvrMeasures, dus, endPeriod, this.ProcessPvrMeasuresNotAggregated);
                return;
            }

            // Each group key is that window's rounded end time and is passed as its period, so
            // records ending in different windows are aggregated separately rather than merged.
            foreach (var group in pvrMeasures.GroupBy(m => m.EndTime.RoundToPeriod(Period)))
            {
                this.Process(group.ToArray(), dus, group.Key, this.ProcessPvrMeasures);
            }

            // Alarms are taken from all PVR records, including those of detection units that were
            // not found in Process.
            var alarms = pvrMeasures.Where(a => a.HasViolations);
            if (alarms.Any())
            {
                Logger.Info($"Set operational alarms for {alarms.Count()} violations");
                this.alarmDb.SetOperationalAlarms(alarms);
            }
        }

        /// <summary>
        /// Groups records by detection unit GUID and handles the groups in parallel. The
        /// repository, broker and logger are therefore called from several threads at once, while
        /// each processAction call works on its own list. Units are matched by comparing the asset
        /// Uid string with the GUID's ToString form.
        /// </summary>
        private void Process(
            MeasurementDto[] measures,
            (Asset du, FtpConnection ftp, SnmpClientConfiguration snmp, Asset[] detectors)[] assets,
            DateTime endPeriod,
            Action<Asset, Asset[], List<MeasurementDto>, DateTime> processAction)
        {
            var groups = measures.GroupBy(m => m.DetectionUnitGUID);
            Parallel.ForEach(
                groups,
                g =>
                {
                    var (du, ftp, snmp, detectors) = assets.FirstOrDefault(a => a.du.Uid == g.Key.ToString());
                    // A failed FirstOrDefault on a tuple array yields the default tuple with all
                    // four fields null. That is the only case skipped here, and those records stay
                    // unflagged for a later tick.
                    if (du == null && ftp == null && snmp == null && detectors == null)
                    {
                        Logger.Warn($"DU {g.Key} | Not found");
                        return;
                    }

                    // Records are flagged after the action returns whether or not a detector
                    // matched or the send succeeded, since the action reports nothing back.
                    processAction(du, detectors, g.ToList(), endPeriod);

                    // Set measures as processed
                    this.measurementDb.SetProcessed(g);
                });
        }

        /// <summary>
        /// Builds one Measurement per record, attached to the detection unit itself rather than a
        /// detector. Each holds a single VehicleTag sample whose value is the VehicleId and whose
        /// time is the controller time. The same list is then sent to each of the two queues whose
        /// name is non-empty.
        /// </summary>
        private void ProcessPvrMeasuresNotAggregated(Asset detectionUnit, Asset[] detectors, List<MeasurementDto> pvrMeasures, DateTime period)
        {
            var measurements = pvrMeasures
                .Select(m => new Measurement
                {
                    AssociatedAsset = detectionUnit.Uid,
                    MeasurementTime = Clock.Now,
                    Type = MeasurementType.Raw,
                    Samples = new List<Sample>
                    {
                        new Sample
                        {
                            Origin = new DataSource(DataSourceType.Ntcip, "Ntcip1206"),
                            SampleTime = m.ControllerTime,
                            Value = m.VehicleId,
                            Period = this.config.GetMeasuresInterval,
                            Type = new SampleTypeInfo(SampleType.VehicleTag),
                            Accuracy = 100,
                        },
                    },
                })
                .ToList();

            var logId = $"DU {detectionUnit.Uid} |";

            if (!string.IsNullOrEmpty(this.config.OutcomingQueue))
            {
                if (this.messageBroker.Send(this.config.OutcomingQueue, new MeasurementCollection(measurements)))
                {
                    Logger.Info($"{logId}Sent {measurements.Count} PVR measures to topic {this.config.OutcomingQueue}");
                }
                else
                {
                    Logger.Warn($"{logId}Error in sending {measurements.Count} PVR measures to message broker topic {this.config.OutcomingQueue}");
                }
            }

            if (!string.IsNullOrEmpty(this.config.OutcomingQueueVehicleTag))
            {
                if (this.messageBroker.Send(this.config.OutcomingQueueVehicleTag, new MeasurementCollection(measurements)))
                {
                    Logger.Info($"{logId}Sent {measurements.Count} PVR measures to topic {this.config.OutcomingQueueVehicleTag}");
                }
                else
                {
                    Logger.Warn($"{logId}Error in sending {measurements.Count} measures to message broker topic {this.config.OutcomingQueueVehicleTag}");
                }
            }

            Logger.Trace(logId + measurements.ToStringLog());
        }

        /// <summary>
        /// For each lane (ArrayNum), sends two measurements to the detector found by external id.
        /// The first carries the lane's total count and average speed. The second carries per-class
        /// count, speed and weight. Lanes with no matching detector are skipped with a warning and
        /// contribute nothing.
        /// </summary>
        private void ProcessPvrMeasures(Asset detectionUnit, Asset[] detectors, List<MeasurementDto> pvrMeasures, DateTime period)
        {
            var measurements = new List<Measurement>();

            var logId = "DU: " + detectionUnit.Uid + " |";

            foreach (var group in pvrMeasures.GroupBy(m => m.ArrayNum))
            {
                // Lanes are zero-based in the records but one-based in detector ids; for example,
                // unit "A7" with ArrayNum 0 looks for detector "A7-1".
                var externalId = $"{detectionUnit.ExternalId}-{group.Key + 1}";
                var detector = detectors?.Where(d => d.ExternalId == externalId).FirstOrDefault();
                if (detector == null)
                {
                    Logger.Warn(logId + "Detector not found " + externalId);
                    continue;
                }

                Logger.Debug(logId + "Process measures for detector " + externalId);

                // The time of the first record in the lane group stands for the whole lane, not
                // the window key passed in as period.
                var time = group.First().EndTime;
                measurements.Add(new Measurement
                {
                    AssociatedAsset = detector.Uid,
                    MeasurementTime = Clock.Now,
                    Type = MeasurementType.Raw,
                    Samples = new List<Sample>
                    {
                        this.NewSample(time, SampleType.VehicleCount, group.Count()), // count
                        this.NewSample(time, SampleType.Speed, Math.Round(group.Select(m => m.Speed).Average() * 0.036, 2, MidpointRounding.AwayFromZero)), // speed average
                    },
                });

                var classifications = new List<MeasurementClassificationData>();

                // The position of each classification uid in the unit's list is compared with each
                // record's Class. Every configured class gets an entry, and one with no records
                // reports zeros at the lane time.
                foreach (var (uid, index) in detectionUnit.MeasurementClassifications.LoopIndex())
                {
                    double count = 0;
                    double speed = 0;
                    double weight = 0;
                    var sampleTime = time;
                    var pvrMeasure = group.Where(m => m.Class == index).ToList();
                    if (pvrMeasure.Any())
                    {
                        // When a class has records, its sample time becomes that class's first
                        // EndTime, and weight is the rounded average of TotalGrossWeight.
                        sampleTime = pvrMeasure.FirstOrDefault().EndTime;
                        count = pvrMeasure.Count;
                        speed = Math.Round(pvrMeasure.Select(m => m.Speed).Average() * 0.036, 2, MidpointRounding.AwayFromZero);
                        weight = Math.Round(pvrMeasure.Select(m => m.TotalGrossWeight).Average(), 2, MidpointRounding.AwayFromZero);
                    }

                    classifications.Add(new MeasurementClassificationData
                    {
                        UId = uid,
                        Samples = new List<Sample>
                        {
                            this.NewSample(sampleTime, SampleType.VehicleCount, count),
                            this.NewSample(sampleTime, SampleType.Speed, speed),
                            this.NewSample(sampleTime, SampleType.Weight50ElementAvg, weight),
                        },
                    });
                }

                measurements.Add(new Measurement
                {
                    AssociatedAsset = detector.Uid,
                    MeasurementTime = Clock.Now,
                    Classifications = classifications,
                    Type = MeasurementType.Raw,
                });
            }

            if (!measurements.Any())
            {
                Logger.Info(logId + "Not valid PVR measures found.");
                return;
            }

            if (this.messageBroker.Send(this.config.OutcomingQueue, new MeasurementCollection(measurements)))
            {
                Logger.Info($"{logId}Sent {measurements.Count} PVR measures to topic {this.config.OutcomingQueue}");
            }
            else
            {
                Logger.Warn($"{logId}Error in sending  {measurements.Count} measures to message broker topic {this.config.OutcomingQueue}");
            }
        }

        /// <summary>
        /// Uses the tick's cut-off period as the time of every sample. Records with classification
        /// disabled feed only the total count. Records with classification enabled feed only the
        /// per-class counts.
        /// </summary>
        private void ProcessBinnedMeasures(Asset detectionUnit, Asset[] detectors, List<MeasurementDto> binnedMeasures, DateTime period)
        {
            var logId = "DU: " + detectionUnit.Uid + " |";

            var measurements = new List<Measurement>();

            foreach (var group in binnedMeasures.GroupBy(m => m.ArrayNum))
            {
                var externalId = $"{detectionUnit.ExternalId}-{group.Key + 1}";
                var detector = detectors?.Where(d => d.ExternalId == externalId).FirstOrDefault();
                if (detector == null)
                {
                    Logger.Warn(logId + "Detector not found " + externalId);
                    continue;
                }

                Logger.Debug(logId + "Process measures for detector " + externalId);

                var samplesClassificationDisabled = group.Where(m => !m.ClassificationEnabled).ToList();

                measurements.Add(new Measurement
                {
                    AssociatedAsset = detector.Uid,
                    MeasurementTime = Clock.Now,
                    Type = MeasurementType.Raw,
                    Samples = new List<Sample>
                    {
                        this.NewSample(period, SampleType.VehicleCount, samplesClassificationDisabled.Sum(m => m.TotalVehiclesCount)), // count
                    },
                });

                var samplesClassified = group.Where(m => m.ClassificationEnabled).ToList();

                // Each class's count is the sum of GetClassValue at that class's position over the
                // classified records, so a lane with none of them still reports every class with
                // 0.
                var classifications = detectionUnit.MeasurementClassifications.Select((uid, index) => new MeasurementClassificationData
                {
                    UId = uid,
                    Samples = new List<Sample>
                    {
                        new Sample { SampleTime = period, Value = (double)samplesClassified.Sum(m => m.GetClassValue(index)), Period = Period, Type = new SampleTypeInfo(SampleType.VehicleCount), Accuracy = 100 },
                    },
                }).ToList();

                measurements.Add(new Measurement
                {
                    AssociatedAsset = detector.Uid,
                    MeasurementTime = Clock.Now,
                    Type = MeasurementType.Raw,
                    Classifications = classifications,
                });
            }

            if (!measurements.Any())
            {
                Logger.Info(logId + "Not valid binned measures found.");
                return;
            }

            Logger.Info(logId + "Sending binned measures to topic " + this.config.OutcomingQueue);

            // A failed send is only logged; the caller still flags these records as processed.
            if (!this.messageBroker.Send(this.config.OutcomingQueue, new MeasurementCollection(measurements)))
            {
                Logger.Warn(logId + "Error in sending measures to message broker topic " + this.config.OutcomingQueue);
            }
        }

        /// <summary>
        /// Every sample from this helper carries the fixed Period and an accuracy of 100.
        /// </summary>
        private Sample NewSample(DateTime sampleTime, SampleType type, object value)
            => new Sample { SampleTime = sampleTime, Value = value, Period = Period, Accuracy = 100, Type = new SampleTypeInfo(type) };

        /// <summary>
        /// The base class is disposed before the broker it may still be using on a timer callback.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (disposing)
            {
                this.messageBroker?.Dispose();
            }
        }
    }
}
