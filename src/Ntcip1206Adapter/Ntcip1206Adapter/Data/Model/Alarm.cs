/*
 * Holds one active fault alarm, which AlarmService keeps per unit and type and refreshes on each
 * SetAlarm.
 */
using Braroro.Elvovia.TC.Libs.Abstractions;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using System;

namespace Ntcip1206Adapter.Data.Model
{
    public class Alarm
    {
        public string[] InvolvedIO;
        public DateTime Timestamp;
        public AlarmType AlarmType;
    }
}
