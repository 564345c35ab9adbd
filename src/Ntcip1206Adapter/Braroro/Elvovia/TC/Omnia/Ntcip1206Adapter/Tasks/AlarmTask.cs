/*
 * A hosted service that, on each timer tick, builds the full alarm list for every NTCIP 1206
 * detection unit in the detectors cache and posts it to the server client. For each unit it
 * combines four locally tracked alarm types read from the alarm repository, the plate alarms the
 * server already reports, and stored operational alarms whose plates are not already reported
 * unacknowledged. Units are handled in parallel, and a failure on one unit is logged as a warning
 * without stopping the others. When the config is disabled, the message broker is disposed and the
 * timer is never started.
 */
using Braroro.Elvovia.TC.Libs.Abstractions.DataPersistence;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Libs.Abstractions.ServiceHosting;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Libs.Messaging;
using Braroro.Elvovia.TC.Omnia.Ntcip1206Adapter.Config;
using Braroro.Elvovia.TC.Omnia.Ntcip1206Adapter.WorkerCache;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Braroro.Elvovia.TC.Omnia.Ntcip1206Adapter.DataModel;
using Braroro.Elvovia.TC.Omnia.Ntcip1206Adapter.Logic;
using Braroro.Elvovia.TC.Omnia.Ntcip1206Adapter.Rest;
using Braroro.Elvovia.TC.Omnia.Ntcip1206Adapter.Rest.Model;

namespace Braroro.Elvovia.TC.Omnia.Ntcip1206Adapter.Tasks {
    public class AlarmTask : HostedServiceBase {

        private readonly IMessageBroker messageBroker;
        private readonly IAlarmTaskConfig config;
        private readonly IOmniaServerRestClient omniaClient;
        private readonly IRepository<AlarmDto> alarmDb;
        private readonly IRepository<OperationalAlarmDto> operationalAlarmDb;
        private readonly IDetectorsCache detectorsCache;

        public AlarmTask(IMessageBroker messageBroker, IOmniaServerRestClient omniaClient,
            IRepository<AlarmDto> alarmDb, IRepository<OperationalAlarmDto> operationalAlarmDb,
            IDetectorsCache detectorsCache, IAlarmTaskConfig config) {
            this.messageBroker = messageBroker ?? throw new ArgumentNullException(nameof(messageBroker));
            this.omniaClient = omniaClient ?? throw new ArgumentNullException(nameof(omniaClient));
            this.alarmDb = alarmDb ?? throw new ArgumentNullException(nameof(alarmDb));
            this.operationalAlarmDb = operationalAlarmDb ?? throw new ArgumentNullException(nameof(operationalAlarmDb));
            this.config = config ?? throw new ArgumentNullException(nameof(config));
            this.detectorsCache = detectorsCache ?? throw new ArgumentNullException(nameof(detectorsCache));
        }

        /// <summary>
        /// Returns at once in both branches; the recurring work runs in OnTimerElapsed once
        /// StartTimer is called.
        /// </summary>
        protected override Task ExecuteAsync(CancellationToken cancellationToken) {
            if (!config.Enabled) {
                messageBroker.Dispose();
                return Task.CompletedTask;
            }

            messageBroker.Name = GetType().Name;

            StartTimer(config.Timer);
            return Task.CompletedTask;
        }

        protected override void OnTimerElapsed(object state) {
            // The cache is reloaded before the mapping is read, so each tick works on the current
            // set of detection units.
            detectorsCache.LoadDetectionUnits();

            var detectionUnitsMapping = detectorsCache.GetNtcip1206DetectionUnitsMapping();

            Logger.Info($"Retrieved {detectionUnitsMapping.Length} detection units from StatusMap.");

            Logger.Info($"Current alarms: {alarmDb.GetAll().Count()}");

            // Parallel.ForEach returns only after every unit has been handled, so "Work done" is
            // logged after all posts have finished or failed.
            Parallel.ForEach(detectionUnitsMapping, asset => {
                string du = "DU " + asset.detectionUnit.Uid + " | ";
                try {
                    var activeAlarms = GetActiveAlarms(asset.detectionUnit.Uid);
                    Logger.Debug($"{du}Active alarms = {activeAlarms.Length}");

                    var serverAlarms = GetServerAlarms(asset.detectionUnit.Uid);
                    Logger.Debug($"{du}Current alarms = {serverAlarms.Length}");

                    var operationalAlarms = GetOperationalAlarms(asset.detectionUnit.Uid, serverAlarms);
                    Logger.Debug($"{du}Operational alarms = {operationalAlarms.Length}");

                    // Union drops duplicates using Alarm's equality and keeps first-seen order:
                    // active alarms, then server alarms, then operational alarms.
                    var alarms = activeAlarms.Union(serverAlarms).Union(operationalAlarms)
                        .ToList();

                    // Wait blocks this worker thread until the post completes; a failed post
                    // surfaces as an AggregateException caught below.
                    omniaClient.PostAlarmAsync(alarms, asset.detectionUnit.Uid, asset.detectionUnit.Type).Wait();
                    Logger.Info($"{du}Post {alarms.Count()} alarms");
                } catch (Exception e) {
                    Logger.Warn($"{du}{e.Message}", e);
                }
            });

            Logger.Info("Work done.");
        }

        private Alarm[] GetServerAlarms(string uid) {
            // The status is always requested as a DensiSense asset, and only plate alarms are
            // kept, which is what GetOperationalAlarms matches against.
            var response = omniaClient.GetStatusAsync(uid, AssetType.DensiSense).Result;
            return response.Alarms
                .Where(a => a.IsPlateAlarm())
                .ToArray();
        }

        /// <summary>
        /// Always yields exactly four alarms, one per tracked type, each built from the time stored
        /// for this uid and type.
        /// </summary>
        private Alarm[] GetActiveAlarms(string uid) {
            return new[] {
                AlarmType.NotReachable.NewAlarm(alarmDb.GetAlarmTime(uid, AlarmType.NotReachable)),
                AlarmType.DisabledIO.NewAlarm(alarmDb.GetAlarmTime(uid, AlarmType.DisabledIO)),
                AlarmType.FaultIO.NewAlarm(alarmDb.GetAlarmTime(uid, AlarmType.FaultIO)),
                AlarmType.NotConfigured.NewAlarm(alarmDb.GetAlarmTime(uid, AlarmType.NotConfigured))
            };
        }

        /// <summary>
        /// Example: the server holds an unacknowledged NotWimLane alarm for plate AB123, and stored
        /// records exist for AB123 and CD456; only CD456 becomes a new alarm. A plate whose server
        /// alarm is acknowledged is not excluded, so its record is posted again.
        /// </summary>
        private Alarm[] GetOperationalAlarms(string uid, Alarm[] currentAlarms) {
            var operationalAlarms = operationalAlarmDb.GetOperationalAlarms(uid);
            // A null or empty result gives an empty array, so the Union in OnTimerElapsed adds
            // nothing for this unit.
            if (operationalAlarms == null || !operationalAlarms.Any()) {
                return Array.Empty<Alarm>();
            }

            // Alarms lacking a plate parameter give null and are filtered out, so they never match
            // a VehicleId.
            var plates = currentAlarms
                .Where(a => !a.Acknowledged && a.Description == OperationalAlarmType.NotWimLane.Description())
                .Select(a => a.GetParameter(ConstantsParameter.ParamPlate))
                .Where(a => a != null)
                .ToHashSet();

            return operationalAlarms
                .Where(a => !plates.Contains(a.VehicleId))
                .Select(a => new Alarm {
                    Code = ConstantsParameter.ViolationCode,
                    Description = OperationalAlarmType.NotWimLane.Description(),
                    StartTime = a.Timestamp.ToStringAlarm(),
                    AlarmParameters = new List<AlarmParameter> {
                        new AlarmParameter(ConstantsParameter.ParamPlate, a.VehicleId)
                    }
                }).ToArray();
        }

        /// <summary>
        /// The broker is disposed only on explicit disposal, after the base class has disposed its
        /// own resources.
        /// </summary>
        protected override void Dispose(bool disposing) {
            base.Dispose(disposing);
            if (!disposing) {
                return;
            }

            messageBroker?.Dispose();
        }
    }
}
