/*
 * Binds the "TaskMeasurementRead" configuration section to a settable class whose interface
 * exposes only an on/off switch and timer options, read-only.
 */
using Braroro.Elvovia.TC.Libs.Abstractions.Config;
using Braroro.Elvovia.TC.Libs.Abstractions.Util;

namespace Braroro.Elvovia.TC.Omnia.Ntcip1206Adapter.Config
{
    [ConfigSection("TaskMeasurementRead")]
    public class MeasurementReadTaskConfig : IMeasurementReadTaskConfig
    {
        public bool Enabled { get; set; }
        public TimerOptions Timer { get; set; }
    }

    public interface IMeasurementReadTaskConfig
    {
        bool Enabled { get; }
        TimerOptions Timer { get; }
    }
}
