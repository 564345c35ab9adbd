/*
 * Polls each NTCIP 1206 detection unit over SNMP on a timer and publishes an En_Service or Offline
 * diagnostic status for the unit and each of its detectors, setting or closing per-unit alarms
 * along the way. Each tick reloads the units, the detectors grouped by unit Uid and the SNMP
 * connection settings into fields, then checks units one by one. A detector is matched by the
 * number after the last '-' in its ExternalId to logical IO rows, and those IO numbers to physical
 * IO rows whose status codes decide its state.
 */
using Ntcip1206Adapter.Data.Model;
using Braroro.Elvovia.Libs.DependencyInjection;
using Braroro.Elvovia.TC.Libs.Abstractions.Extensions;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Libs.Abstractions.SnmpClient;
using Braroro.Elvovia.TC.Libs.Abstractions.Util;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Libs.Messaging;
using Braroro.Elvovia.TC.Libs.StatusMap;
using Braroro.Elvovia.TC.Omnia.Ntcip1206.Lib.Abstractions.Snmp;
using Braroro.Elvovia.TC.Omnia.Ntcip1206.Lib.Snmp.Model;
using Braroro.Elvovia.TC.Libs.Abstractions;
using Braroro.Elvovia.TC.Omnia.Ntcip1206Adapter.Abstractions.Config;
using Braroro.Elvovia.TC.Omnia.Ntcip1206Adapter.WorkerService;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Braroro.Elvovia.TC.Omnia.Ntcip1206Adapter.Tasks
{


    /// <summary> Task Diagnostic
    /// Check reachability of detection units
    /// Get the status for each detector on the NTCIP DCM
    /// Set asset Diagnostic status based on NTCIP DCM maintenance status and IO status
    /// </summary>
    public class TaskDiagnostic : TaskBase
    {
        private readonly IMessageBroker messageBroker;
        private readonly ITaskDiagnosticConfig config;
        private readonly IAssetRetrieveService assetRetrieveService;
        private readonly IAlarmService operationalAlarmService;

        private readonly int recoveryTimerInterval;
        private readonly int storeTimerInterval;

        /// <summary>
        /// Keyed by detection unit Uid; a unit with no entry makes the indexer in
        /// GetDetectionUnitDiagnosticStatus throw, so that unit is logged and skipped with no
        /// status sent.
        /// </summary>
        private Dictionary<string, ISnmpClientConfiguration> DCMConnectionValues;
        private List<Asset> detectionUnitsCache;
        /// <summary>
        /// Maps a detection unit Uid to its detector assets; units without an entry get no
        /// per-detector processing.
        /// </summary>
        private Dictionary<string, List<Asset>> detectorsCache;

        public TaskDiagnostic(IMessageBroker messageBroker, IStatusMap statusMap, ITaskDiagnosticConfig config,
            ISnmpClientNtcip1206 snmpClient, IDependencyResolver dependencyResolver, IAssetRetrieveService assetRetrieveService, IAlarmService operationalAlarmService)
            : base(statusMap, snmpClient, dependencyResolver)
        {
            // Only these four dependencies are null-checked here; the SNMP client, status map and
            // resolver go to the base constructor as given.
            this.messageBroker = messageBroker ?? throw new ArgumentNullException(nameof(messageBroker));
            this.config = config ?? throw new ArgumentNullException(nameof(config));
            this.assetRetrieveService = assetRetrieveService ?? throw new ArgumentNullException(nameof(assetRetrieveService));
            this.operationalAlarmService = operationalAlarmService ?? throw new ArgumentNullException(nameof(operationalAlarmService));

            this.recoveryTimerInterval = this.config.RecoveryTimerInterval;
            this.storeTimerInterval = this.config.StoreTimerInterval;
        }

        protected override Task ExecuteAsync(CancellationToken cancellationToken)
        {
            // When disabled, no timer is started here, so no diagnostic work is scheduled by this
            // task.
            if (!config.Enabled)
            {
                return Task.CompletedTask;
            }
            // The broker is named before the timer starts, so every message sent from the timer
            // callback carries this name.
            messageBroker.Name = this.GetType().Name;

            StartTimer(config.Timer);

            return Task.CompletedTask;
        }

        private readonly object locker = new object();

        protected override void OnTimerElapsed(object state)
        {
            Logger.Info("Work has been started...");


            // Cache configuration every run
            detectionUnitsCache = this.assetRetrieveService.GetNtcip1206DetectionUnits();            
            // All three caches are replaced every tick, so asset or connection changes take effect
            // on the next run.
            detectorsCache = this.assetRetrieveService.GetNtcip1206Detectors();            
            DCMConnectionValues = this.assetRetrieveService.GetSNMPConnectionValue();

            // GetDetectionUnitDiagnosticStatus reads the DCMConnectionValues and detectorsCache
            // fields rather than these arguments; it relies on the fields having been set just
            // above.
            GetDiagnosticStatus(detectionUnitsCache, detectorsCache, DCMConnectionValues);

            Logger.Info("Work done.");
        }

        /// <summary>
        /// Get the diagnostic status for each detection unit and send alarms
        /// </summary>
        private void GetDiagnosticStatus(
            List<Asset> detectionUnits,
            Dictionary<string, List<Asset>> detectorsCache,
            Dictionary<string, ISnmpClientConfiguration> DCMConnectionValues)
        {
            foreach (var du in detectionUnits)
            {
                try
                {
                    GetDetectionUnitDiagnosticStatus(du);
                }
                catch (Exception ex)
                {
                    // Catching per unit keeps one bad unit (missing IP parameter, missing
                    // connection entry, SNMP error) from stopping the others in the same tick.
                    Logger.Warn($"Cannot get diagnostic status of detection unit {du.Uid}: {ex}");
                }
            }
        }


        private void GetDetectionUnitDiagnosticStatus(Asset du)
        {
            // If no non-null IP_ADDRESS parameter exists, this line throws and the caller's catch
            // skips the unit; the value is used only in the log line below.
            string ip = du.Parameters.FirstOrDefault(p => p.Key == "IP_ADDRESS" && p.Value != null).Value.ToString();
            Logger.Info("Getting diagnostic status of item " + du.Uid + " (host "+ip+")");


            List<DcmLogicalIOArrayMapTable> dcmLogicalIOArrayMapTables = 
                snmpClient.GetTable(DCMConnectionValues[du.Uid], typeof(DcmLogicalIOArrayMapTable))?.Cast<DcmLogicalIOArrayMapTable>()?.ToList();
            // A null result or zero rows are both treated as unreachable; the early return leaves
            // the NotConfigured, DisabledIO and FaultIO alarms as they were.
            if(dcmLogicalIOArrayMapTables == null || !dcmLogicalIOArrayMapTables.Any())
            {
                Logger.Info($"No DcmLogicalIOArrayMapTable rows found or device not reachable - sending DOWN to detection unit and all its detectors");
                SetDetectionUnitAndDetectorsStatus(du.Uid, WellKnownDetectionUnitStatusType.Offline);
                operationalAlarmService.SetAlarm(du.Uid, AlarmType.NotReachable);
                return;
            }
            
            List<DcmPhysicalLogicalMapTable> dcmPhysicalLogicalMapTables =
                snmpClient.GetTable(DCMConnectionValues[du.Uid], typeof(DcmPhysicalLogicalMapTable))?.Cast<DcmPhysicalLogicalMapTable>()?.ToList();
            if (dcmPhysicalLogicalMapTables == null || !dcmPhysicalLogicalMapTables.Any())
            {
                Logger.Info($"No DcmPhysicalLogicalMapTable rows found or device not reachable - sending DOWN to detection unit and all its detectors");
                SetDetectionUnitAndDetectorsStatus(du.Uid, WellKnownDetectionUnitStatusType.Offline);
                operationalAlarmService.SetAlarm(du.Uid, AlarmType.NotReachable);
                return;
            }
            
            // Set the device to UP and process underlying detectors, if any detector exists
            SendDiagnosticStatus(du.Uid, WellKnownDetectionUnitStatusType.En_Service);
            operationalAlarmService.CloseAlarm(du.Uid, AlarmType.NotReachable);
            
            // With no detectors cached for this unit, the return also skips the three alarm
            // updates at the end, so those alarms keep their previous state.
            if (!detectorsCache.ContainsKey(du.Uid))
            {
                return;
            }

            bool notConfigured = false;
            bool disabledIO = false;
            bool faultIO = false;

            foreach (var detector in detectorsCache[du.Uid])
            {
                try
                {
                    // ExternalId must end in a '-' followed by an integer, e.g. "D-12" gives
                    // array number 12; a missing part or non-number throws and is caught below, so
                    // that detector gets no status this run and sets no alarm flag.
                    int detectorArrayNum = int.Parse(detector.ExternalId.Split("-").Last());
                    // Example: ExternalId "D-12" matches rows with dcmIOAMArrNum 12; if those rows
                    // carry IO numbers 3 and 4, physical rows with dcmPLMLogIONum 3 or 4 are
                    // checked next.
                    var foundDcmLogicalIOArrayMaps =
                        dcmLogicalIOArrayMapTables.Where(r => r.dcmIOAMArrNum == detectorArrayNum).ToList();

                    if (!foundDcmLogicalIOArrayMaps.Any())
                    {
                        Logger.Warn($"No record in table DcmLogicalIOArrayMapTable found with array nuber {detectorArrayNum} - setting detector {detector.ExternalId} DOWN");
                        SendDiagnosticStatus(detector.Uid, WellKnownDetectionUnitStatusType.Offline);
                        notConfigured = true;
                        continue;
                    }
                    // This is a deferred query over the list above, evaluated again on each use in
                    // the filter and in the log message.
                    var IONumToBeChecked = foundDcmLogicalIOArrayMaps.Select(r => r.dcmIOAMIONum);

                    var foundDcmPhysicalLogicalMaps =
                        dcmPhysicalLogicalMapTables.Where(r => IONumToBeChecked.Contains(r.dcmPLMLogIONum)).ToList();

                    if (!foundDcmPhysicalLogicalMaps.Any())
                    {
                        Logger.Warn($"No record in table DcmPhysicalLogicalMapTable found with dcmPLMLogIONum in ["
                            + string.Join(", ", IONumToBeChecked)
                            + $"] - setting detector {detector.ExternalId} DOWN");
                        SendDiagnosticStatus(detector.Uid, WellKnownDetectionUnitStatusType.Offline);
                        notConfigured = true;
                        continue;
                    }

                    // 1 (operational, BC IO enabled or pending diasable) OR 5 (operational, disabled by Bus Controller, ready to be enabled)
                    if (foundDcmPhysicalLogicalMaps.All(r => r.dcmPhysicalLogicalIOStatus == 1 || r.dcmPhysicalLogicalIOStatus == 5)) {
                        // the unit is operational or disabled (by the BC), so UP
                        SendDiagnosticStatus(detector.Uid, WellKnownDetectionUnitStatusType.En_Service);
                    } else {
                        // either the IO configuration/pull-up is wrong, or the electrical input is enabled/disabled via front panel (useless for us)
                        Logger.Info($"Setting detector {detector.ExternalId} down because of the following dcmPhysicalLogicalIOStatus: [" 
                            + string.Join(", ", foundDcmPhysicalLogicalMaps.Select(r => r.dcmPhysicalLogicalIOStatus))
                            + "]");

                        // 2 IO is disabled
                        if (foundDcmPhysicalLogicalMaps.Any(r => r.dcmPhysicalLogicalIOStatus == 2))
                        {
                            // Flags are unit-wide: one detector with a status 2 row is enough to
                            // raise DisabledIO for the whole unit.
                            disabledIO = true;
                        }
                        // 3 IO is faulty
                        if (foundDcmPhysicalLogicalMaps.Any(r => r.dcmPhysicalLogicalIOStatus == 3))
                        {
                            faultIO = true;
                        }
                        
                        SendDiagnosticStatus(detector.Uid, WellKnownDetectionUnitStatusType.Offline);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Warn($"Cannot get diagnostic status of detector {detector.Uid}: {ex}");
                }
            }

            // NotConfigured covers detectors missing rows in either table; it is set or closed
            // once per unit after all detectors are seen.
            if (notConfigured)
            {
                operationalAlarmService.SetAlarm(du.Uid, AlarmType.NotConfigured);
            }
            else
            {
                operationalAlarmService.CloseAlarm(du.Uid, AlarmType.NotConfigured);
            }

            // Each IO alarm is set while a detector reports it and closed otherwise; a detector
            // that threw in the loop counts as clean here.
            if (disabledIO)
            {
                operationalAlarmService.SetAlarm(du.Uid, AlarmType.DisabledIO);
            }
            else
            {
                operationalAlarmService.CloseAlarm(du.Uid, AlarmType.DisabledIO);
            }

            if (faultIO)
            {
                operationalAlarmService.SetAlarm(du.Uid, AlarmType.FaultIO);
            }
            else
            {
                operationalAlarmService.CloseAlarm(du.Uid, AlarmType.FaultIO);   
            }
        }

        /// <summary>
        /// Set device and underlying detectors with the same status
        /// </summary>
        private void SetDetectionUnitAndDetectorsStatus(string uid, WellKnownDetectionUnitStatusType status)
        {
            SendDiagnosticStatus(uid, status);
            if (detectorsCache.TryGetValue(uid, out var detectors))
            {
                detectors.ForEachItem(d => SendDiagnosticStatus(d.Uid, status));
            }
        }


        private void SendDiagnosticStatus(string associatedAsset, WellKnownDetectionUnitStatusType WellKnownDetectionUnitStatusType)
        {
            // Each call builds a fresh collection holding exactly one status item, so a unit with
            // N detectors produces N+1 separate sends.
            DiagnosticStatusCollection diagnosticStatusCollection = new DiagnosticStatusCollection();
            diagnosticStatusCollection.Items = new List<DiagnosticStatus>();
            DiagnosticStatus diagnosticStatus = new DiagnosticStatus();

            diagnosticStatus.AssociatedAsset = associatedAsset;
            diagnosticStatus.StatusTime = Clock.Now;
            diagnosticStatus.LastUpdateTime = Clock.Now;
            // The enum is sent as its integer value; receivers see the number, not the name.
            diagnosticStatus.Status = (int)WellKnownDetectionUnitStatusType;

            diagnosticStatusCollection.Items.Add(diagnosticStatus);

            Logger.Info($"Sending diagnostic status: {WellKnownDetectionUnitStatusType} to asset {associatedAsset}");

            // A failed send is only logged; there is no retry, so that status is lost until the
            // next tick sends it again.
            if (!messageBroker.Send(config.OutcomingQueue, diagnosticStatusCollection))
            {
                Logger.Warn("Current diagnostic status has not been sent");
            };
        }

        protected override void Dispose(bool disposing)
        {
            // The base is disposed before the broker; the broker is disposed only on explicit
            // disposal, not from a finalizer path.
            base.Dispose(disposing);
            if (disposing)
            {
                messageBroker.Dispose();
            }
        }
    }
}
