/*
 * One compliance event for a vehicle, stamped with the report's timestamp when SetOperationalAlarm
 * adds it and returned once by GetOperationalAlarms.
 */
using Braroro.Elvovia.TC.Libs.Abstractions;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using System;

namespace Ntcip1206Adapter.Data.Model
{
    //OperationalAlarm = vehicle compliance violations
    public class OperationalAlarm
    {
        public string VehicleId;
        public DateTime Timestamp;
        public OperationalAlarmType AlarmType;
    }
}
