using System;
using System.Collections.Generic;
using System.Linq;
using Braroro.Elvovia.TC.Libs.Abstractions;
using Braroro.Elvovia.TC.Libs.Abstractions.DataPersistence;

namespace Braroro.Elvovia.TC.Omnia.Ntcip1206Adapter.DataModel
{
    internal static class AlarmRepositoryExtensions
    {
        /// <summary>
        /// When the alarm of this type opened for the unit, or null when it is not open.
        /// </summary>
        public static DateTime? GetAlarmTime(this IRepository<AlarmDto> repository, string uid, AlarmType type)
            => repository.GetAll(a => a.DetectionUnit == uid && a.AlarmType == type).FirstOrDefault()?.Timestamp;

        public static void SetAlarm(this IRepository<AlarmDto> repository, string uid, AlarmType type)
            => repository.AddRange(new[] { new AlarmDto { DetectionUnit = uid, AlarmType = type, Timestamp = Clock.Now } });

        public static void CloseAlarm(this IRepository<AlarmDto> repository, string uid, AlarmType type)
            => repository.Delete(a => a.DetectionUnit == uid && a.AlarmType == type);

        /// <summary>
        /// The unit's alarms from its detectors' alarms: NotConfigured when any detector is not
        /// configured, DisabledIO when any IO is disabled, FaultIO when any is faulty; each is
        /// closed when no detector has it.
        /// </summary>
        public static void SetAlarms(this IRepository<AlarmDto> repository, string uid, IEnumerable<AlarmType> detectorAlarms)
        {
            var alarms = detectorAlarms.ToList();
            foreach (var type in new[] { AlarmType.NotConfigured, AlarmType.DisabledIO, AlarmType.FaultIO })
            {
                if (alarms.Contains(type))
                {
                    repository.SetAlarm(uid, type);
                }
                else
                {
                    repository.CloseAlarm(uid, type);
                }
            }
        }

        /// <summary>
        /// Stores one alarm per violation of each measure: status flag bit 2 is over height, bit 9
        /// not in the WIM lane, and a positive axle weight violation code over weight.
        /// </summary>
        public static void SetOperationalAlarms(this IRepository<OperationalAlarmDto> repository, IEnumerable<MeasurementDto> measures)
        {
            repository.AddRange(measures.SelectMany(m => Violations(m).Select(type => new OperationalAlarmDto
            {
                DetectionUnit = m.DetectionUnitGUID.ToString(),
                AlarmType = type,
                VehicleId = m.VehicleId,
                Timestamp = m.EndTime
            })).ToList());
        }

        /// <summary>
        /// Draining read: the unit's operational alarms are returned once and removed.
        /// </summary>
        public static OperationalAlarmDto[] GetOperationalAlarms(this IRepository<OperationalAlarmDto> repository, string uid)
            => repository.Delete(a => a.DetectionUnit == uid);

        private static IEnumerable<OperationalAlarmType> Violations(MeasurementDto measure)
        {
            if ((measure.VehicleStatusFlag & (1 << 2)) != 0) yield return OperationalAlarmType.OverHeight;
            if ((measure.VehicleStatusFlag & (1 << 9)) != 0) yield return OperationalAlarmType.NotWimLane;
            if (measure.AxleWeightViolationCode > 0) yield return OperationalAlarmType.OverWeight;
        }
    }
}
