/*
 * Binds the "TaskAlarm" configuration section to a settable class and exposes it read-only through
 * IAlarmTaskConfig, carrying an on/off switch, timer options and a StatusUpId number.
 */
using Braroro.Elvovia.TC.Libs.Abstractions.Config;
using Braroro.Elvovia.TC.Libs.Abstractions.Util;

namespace Braroro.Elvovia.TC.Omnia.Ntcip1206Adapter.Config
{
    [ConfigSection("TaskAlarm")]
    public class AlarmTaskConfig : IAlarmTaskConfig
    {
        public bool Enabled { get; set; }
        public TimerOptions Timer { get; set; }
        public int StatusUpId { get; set; }
    }

    public interface IAlarmTaskConfig
    {
        bool Enabled { get; }
        TimerOptions Timer { get;  }
        int StatusUpId { get; }
    }

}
