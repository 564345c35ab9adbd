/*
 * Keeps in-memory alarms for each detection unit, of two kinds. Operational alarms are queued by
 * SetOperationalAlarm and drained by GetOperationalAlarms. Fault alarms are keyed by type and stay
 * active from SetAlarm until CloseAlarm. One vehicle report can queue up to three operational
 * alarms. Only the operational methods take locker.
 */
using Ntcip1206Adapter.Data.Model;
using Braroro.Elvovia.TC.Libs.Abstractions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Braroro.Elvovia.TC.Omnia.Ntcip1206Adapter.WorkerService
{
    public class AlarmService : IAlarmService
    {
        private readonly object locker = new object();
        /// <summary>
        /// Per-unit queue of operational alarms; an entry stays once created and is only emptied by
        /// GetOperationalAlarms.
        /// </summary>
        private readonly Dictionary<string, List<OperationalAlarm>> activeOperationalAlarms = new Dictionary<string, List<OperationalAlarm>>(); 
        /// <summary>
        /// Per-unit fault alarms, at most one per AlarmType.
        /// </summary>
        private readonly Dictionary<string, Dictionary<AlarmType, Alarm>> activeFaultAlarms = new Dictionary<string, Dictionary<AlarmType, Alarm>>();
        public void SetOperationalAlarm(string detectionUnitUid, string vehicleId, int vehicleStatusFlag, int[] AxleWeightViolationCode, DateTime timeStamp)
        {
            lock (locker)
            {
                // The unit's list is created under the lock too, so concurrent first calls for a
                // new unit share one list.
                if (!activeOperationalAlarms.ContainsKey(detectionUnitUid))
                {
                    activeOperationalAlarms[detectionUnitUid] = new List<OperationalAlarm>();
                }

                // Bit 2 (mask 4) adds overHeight and bit 9 (mask 512) adds notWimLane; e.g. a flag
                // of 516 adds both.
                if ((vehicleStatusFlag & (1 << 2)) != 0)
                {
                    activeOperationalAlarms[detectionUnitUid].Add(new OperationalAlarm() { Timestamp = timeStamp, AlarmType = OperationalAlarmType.overHeight, VehicleId = vehicleId });
                }

                if ((vehicleStatusFlag & (1 << 9)) != 0)
                {
                    activeOperationalAlarms[detectionUnitUid].Add(new OperationalAlarm() { Timestamp = timeStamp, AlarmType = OperationalAlarmType.notWimLane, VehicleId = vehicleId });
                }

                // One overWeight alarm is added however many codes are positive; an empty array
                // adds none.
                if (AxleWeightViolationCode.Any(x => x > 0))
                {
                    activeOperationalAlarms[detectionUnitUid].Add(new OperationalAlarm() { Timestamp = timeStamp, AlarmType = OperationalAlarmType.overWeight, VehicleId = vehicleId });
                }
            }
        }

        public List<OperationalAlarm> GetOperationalAlarms(string detectionUnitUid)
        {
            // Null means the unit has never been reported; a known unit with nothing new yields an
            // empty list.
            List<OperationalAlarm> ret = null;

            lock (locker)
            {
                if (activeOperationalAlarms.ContainsKey(detectionUnitUid))
                {
                    // Copy then clear inside the lock, so each alarm is handed out exactly once.
                    ret = new List<OperationalAlarm>(activeOperationalAlarms[detectionUnitUid]);
                    activeOperationalAlarms[detectionUnitUid].Clear();
                }
            }

            return ret;
        }

        /// <summary>
        /// Setting a type that is already active overwrites its timestamp and involved IO instead
        /// of adding a second entry.
        /// </summary>
        public void SetAlarm(string detectionUnitUid, AlarmType alarmType, string[] involvedIODescription)
        {
            if (!activeFaultAlarms.ContainsKey(detectionUnitUid)) { activeFaultAlarms.Add(detectionUnitUid, new Dictionary<AlarmType, Alarm>()); }
            if (!activeFaultAlarms[detectionUnitUid].ContainsKey(alarmType)) { activeFaultAlarms[detectionUnitUid][alarmType] = new Alarm(); }

            activeFaultAlarms[detectionUnitUid][alarmType].Timestamp = Clock.Now;
            activeFaultAlarms[detectionUnitUid][alarmType].InvolvedIO = involvedIODescription;
            activeFaultAlarms[detectionUnitUid][alarmType].AlarmType = alarmType;
        }

        public void CloseAlarm(string detectionUnitUid, AlarmType alarmType)
        {
            // Closing a type that isn't active does nothing to the alarms but leaves an empty
            // dictionary for the unit.
            if (!activeFaultAlarms.ContainsKey(detectionUnitUid)) { activeFaultAlarms.Add(detectionUnitUid, new Dictionary<AlarmType, Alarm>()); }

            if (activeFaultAlarms[detectionUnitUid].ContainsKey(alarmType))
            {
                activeFaultAlarms[detectionUnitUid].Remove(alarmType);
            }
        }

        public Dictionary<AlarmType, Alarm> GetAlarms(string detectionUnitUid)
        {
            // An unknown unit gets a new empty dictionary that isn't stored.
            if (!activeFaultAlarms.ContainsKey(detectionUnitUid)) { return new Dictionary<AlarmType, Alarm>(); }

            // Returns the stored dictionary itself, so later SetAlarm and CloseAlarm calls change
            // what the caller holds.
            return activeFaultAlarms[detectionUnitUid];
        }
    }
}
