using System;
using System.Collections.Generic;
using Ntcip1206Adapter.Data.Model;

namespace Braroro.Elvovia.TC.Omnia.Ntcip1206Adapter.WorkerService
{
    /// <summary>
    /// Alarm service
    /// </summary>
    public interface IAlarmService
    {
        /// <summary>
        /// If condition are true set alarm for operational violation
        /// </summary>
        /// <param name="detectionUnitUid"></param>
        /// <param name="vehicleId"></param>
        /// <param name="vehicleStatusFlag"></param>
        /// <param name="AxleWeightViolationCode"></param>
        /// <param name="timeStamp"></param>
        void SetOperationalAlarm(string detectionUnitUid, string vehicleId, int vehicleStatusFlag, int[] AxleWeightViolationCode, DateTime timeStamp);
        /// <summary>
        /// Get operational alarm
        /// </summary>
        /// <param name="detectionUnitUid"></param>
        /// <returns></returns>
        List<OperationalAlarm> GetOperationalAlarms(string detectionUnitUid);

        /// <summary>
        /// Set alarm
        /// </summary>
        /// <param name="detectionUnitUid">detection unit Uid</param>
        /// <param name="alarmType">alarm type</param>
        /// <param name="involvedIODescription">involved IO description</param>
        void SetAlarm(string detectionUnitUid, AlarmType alarmType, string[] involvedIODescription);
        /// <summary>
        /// Close alarm
        /// </summary>
        /// <param name="detectionUnitUid">detection unit Uid</param>
        /// <param name="alarmType">alarm type</param> 
        void CloseAlarm(string detectionUnitUid, AlarmType alarmType);
        /// <summary>
        /// Get alarms
        /// </summary>
        /// <param name="detectionUnitUid">detection unit Uid</param>
        Dictionary<AlarmType, Alarm> GetAlarms(string detectionUnitUid);
    }
}
