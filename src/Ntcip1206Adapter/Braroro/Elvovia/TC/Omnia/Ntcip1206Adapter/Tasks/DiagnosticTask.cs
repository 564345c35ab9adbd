/*
 * Polls NTCIP 1206 detection units over SNMP on a timer and publishes a diagnostic status for each
 * unit and its detectors, while keeping their alarms in the alarm repository. When enabled,
 * ExecuteAsync names the broker and starts the timer; each tick reloads the detectors cache and
 * processes every unit in parallel. A unit whose two DCM map tables are both read gets Normal
 * status, with each detector's status taken from an alarm computed from those tables. A failed
 * read sends Down for the unit and all its detectors and raises NotReachable. The message broker
 * is shared by all parallel calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Braroro.Elvovia.Libs.DependencyInjection;
using Braroro.Elvovia.TC.Libs.Abstractions;
using Braroro.Elvovia.TC.Libs.Abstractions.DataPersistence;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Libs.Abstractions.ServiceHosting;
using Braroro.Elvovia.TC.Libs.Abstractions.SnmpClient;
using Braroro.Elvovia.TC.Libs.Abstractions.Util;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Libs.Messaging;
using Braroro.Elvovia.TC.Omnia.Ntcip1206.Lib.Snmp;
using Braroro.Elvovia.TC.Omnia.Ntcip1206.Lib.Snmp.Model;
using Braroro.Elvovia.TC.Omnia.Ntcip1206Adapter.Config;
using Braroro.Elvovia.TC.Omnia.Ntcip1206Adapter.DataModel;
using Braroro.Elvovia.TC.Omnia.Ntcip1206Adapter.Logic;
using Braroro.Elvovia.TC.Omnia.Ntcip1206Adapter.WorkerCache;

namespace Braroro.Elvovia.TC.Omnia.Ntcip1206Adapter.Tasks
{
    public class DiagnosticTask : HostedServiceBase
    {
        private readonly IMessageBroker messageBroker;
        private readonly IDependencyResolver dependencyResolver;
        private readonly IRepository<AlarmDto> alarmDb;
        private readonly IDiagnosticTaskConfig config;
        private readonly IDetectorsCache detectorsCache;

        public DiagnosticTask(IMessageBroker messageBroker, IDependencyResolver dependencyResolver, IRepository<AlarmDto> alarmDb, IDiagnosticTaskConfig config, IDetectorsCache detectorsCache)
        {
            this.messageBroker = messageBroker ?? throw new ArgumentNullException(nameof(messageBroker));
            this.dependencyResolver = dependencyResolver ?? throw new ArgumentNullException(nameof(dependencyResolver));
            this.alarmDb = alarmDb ?? throw new ArgumentNullException(nameof(alarmDb));
            this.config = config ?? throw new ArgumentNullException(nameof(config));
            this.detectorsCache = detectorsCache ?? throw new ArgumentNullException(nameof(detectorsCache));
        }
 
        /// <summary>
        /// When disabled, the broker is released at once and no timer is started here. Otherwise
        /// the broker takes the class name before the timer from config begins.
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
            // Reloading before reading the mapping makes each tick work from the units as
            // currently loaded.
            detectorsCache.LoadDetectionUnits();

            var units = detectorsCache.GetNtcip1206DetectionUnitsMapping();

            Logger.Info($"Retrieved {units.Length} detection units. Sending alarms and diagnostic statuses.");

            if (units.Any()) {
                // Process catches its own exceptions, so a failing unit does not stop the other
                // parallel iterations.
                Parallel.ForEach(units, asset => Process(asset.detectionUnit, asset.clientConfiguration, asset.detectors));
            }
        }

        private void Process(Asset du, ISnmpClientConfiguration dmcConnection, Asset[] detectors)
        {
            string prefix = $"DU {du.Uid} | ";
            
            try {
                // A separate SNMP client is resolved for each unit from that unit's own connection
                // configuration.
                var client = dependencyResolver.ResolveSnmpClientNtcip(dmcConnection);

                // Both tables must be read; if either read fails the unit and all its detectors
                // are reported Down and readException carries the reason from the failing read.
                if (client.TryGetTable(out List<DcmLogicalIOArrayMapTable> dcmLogical, out var readException) && client.TryGetTable(out List<DcmPhysicalLogicalMapTable> dcmPhysical, out readException)) {
                    // This is a lazy query that is enumerated twice, once for the sent statuses
                    // and once for the stored alarms. As a result, GetAlarm runs twice per
                    // detector.
                    var detectorsAlarms = detectors
                        .Select(d => new { d.Uid, Alarm = GetAlarm(d, dcmLogical, dcmPhysical) });

                    Send(du.Uid, WellKnownDetectionUnitStatusType.Normal, detectorsAlarms.Select(a => (a.Uid, a.Alarm.ToDetectorStatus())));
                    // Closing NotReachable after a successful read clears the alarm left by an
                    // earlier failed tick.
                    alarmDb.CloseAlarm(du.Uid, AlarmType.NotReachable);
                    alarmDb.SetAlarms(du.Uid, detectorsAlarms.Select(a => a.Alarm));
                } else {
                    Logger.Warn(prefix + "Dcm Map table not found or device not reachable - sending DOWN to detection unit and all its detectors. " + readException.Message);
                    Send(du.Uid, WellKnownDetectionUnitStatusType.Down, detectors.Select(a => (a.Uid, WellKnownTrafficDetectorStatusType.Down)));
                    alarmDb.SetAlarm(du.Uid, AlarmType.NotReachable);
                }
            } catch (Exception e) {
                // Errors from resolving the client, sending, or updating alarms are only logged,
                // and the unit gets no status on this tick.
                Logger.Warn(prefix + " | Get data error: " + e.Message, e);
            }
        }

        private static AlarmType GetAlarm(Asset detector, List<DcmLogicalIOArrayMapTable> dcmLogical, List<DcmPhysicalLogicalMapTable> dcmPhysical) {
            try {
                // ExternalId is expected as "<x>-<array number>"; the part after the last dash
                // selects the logical I/O array, so "D-3" and "D-1-3" give 3. No dash, an empty
                // last part or a non-number falls back to array 0, which then matches only records
                // with array number 0.
                var arrayNum = detector.ExternalId.Contains("-") && int.TryParse(detector.ExternalId.Split("-").Last(), out int temp) ? temp : 0;
                var dcmLogicalRecords = dcmLogical.Where(r => r.dcmIOAMArrNum == arrayNum).ToList();

                // For example, detector "D-3" with no logical record for array 3 is reported
                // NotConfigured.
                if (!dcmLogicalRecords.Any()) return AlarmType.NotConfigured;

                var ioNumToBeChecked = dcmLogicalRecords.Select(r => r.dcmIOAMIONum);
                // Physical rows are kept when their logical I/O number belongs to the selected
                // array. For example, if array 3 lists I/O 5 and 6, only physical rows with
                // logical number 5 or 6 are checked.
                var dcmPhysicalRecords = dcmPhysical.Where(r => ioNumToBeChecked.Contains(r.dcmPLMLogIONum)).ToList();

                if (!dcmPhysicalRecords.Any()) return AlarmType.NotConfigured;

                // Checking DisabledIO first gives it precedence over FaultIO when the matched rows
                // show both.
                if (dcmPhysicalRecords.HasDisabledIOAlarm()) return AlarmType.DisabledIO;
                if (dcmPhysicalRecords.HasFaultIoAlarm()) return AlarmType.FaultIO;

                return AlarmType.None;

            } catch (Exception e) {
                Logger.Warn($"Detector: {detector.Uid} ({detector.ExternalId}) | Cannot get diagnostic status: {e.Message}", e);
                // Any failure while evaluating a detector yields Unknow for that detector alone
                // instead of aborting the whole unit.
                return AlarmType.Unknow;
            }
        }

        private void Send(string du, WellKnownDetectionUnitStatusType duStatus, IEnumerable<(string uid, WellKnownTrafficDetectorStatusType status)> detectorsStatus)
        {
            // A single timestamp is used for both time fields of the unit and of every detector in
            // the collection.
            var now = Clock.Now;
            // The unit's own status is passed to the collection constructor, and each detector
            // status is added to Items after it.
            var diag = new DiagnosticStatusCollection(new DiagnosticStatus { AssociatedAsset = du, StatusTime = now, LastUpdateTime = now, Status = (int)duStatus } );
            diag.Items.AddRange(detectorsStatus.Select(a =>
                new DiagnosticStatus { StatusTime = now, LastUpdateTime = now, AssociatedAsset = a.uid, Status = (int)a.status }));

            // When Send returns false, the only effect is a warning. Nothing is retried here, and
            // the caller still updates alarms.
            if (messageBroker.Send(config.OutcomingQueue, diag)) {
                Logger.Debug($"{du} Sent diagnostic status. {LogHelper.ToStringLog(diag)}");
                return;
            }

            Logger.Warn($"{du} Diagnostic status has not been sent. {LogHelper.ToStringLog(diag)}");
        }

        /// <summary>
        /// The broker is disposed after the base cleanup, and only on explicit disposal, not from a
        /// finalizer.
        /// </summary>
        protected override void Dispose(bool disposing) {
            base.Dispose(disposing);
            if (disposing){
                messageBroker.Dispose();
            }
        }
    }
}
