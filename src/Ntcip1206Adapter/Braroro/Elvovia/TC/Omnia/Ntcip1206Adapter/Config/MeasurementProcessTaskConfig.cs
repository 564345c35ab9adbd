/*
 * Binds the "TaskMeasurementProcess" configuration section to a settable class, read through
 * IMeasurementProcessTaskConfig: an on/off switch, timer options, two outgoing queue names,
 * interval settings and a flag for non-aggregated data.
 */
using Braroro.Elvovia.TC.Libs.Abstractions.Config;
using Braroro.Elvovia.TC.Libs.Abstractions.Util;

namespace Braroro.Elvovia.TC.Omnia.Ntcip1206Adapter.Config
{
    [ConfigSection("TaskMeasurementProcess")]
    public class MeasurementProcessTaskConfig : IMeasurementProcessTaskConfig
    {
        public bool Enabled { get; set; }
        public TimerOptions Timer { get; set; }
        public string OutcomingQueue { get; set; }
        public int GetMeasuresInterval { get; set; }
        /// <summary>
        /// This value is on the class but not on the interface, so code that holds only
        /// IMeasurementProcessTaskConfig cannot read it.
        /// </summary>
        public int GetConnectionValuesInterval { get; set; }
        public bool NotAggregatedData { get; set; }
        public string OutcomingQueueVehicleTag { get; set; }
    }

    public interface IMeasurementProcessTaskConfig
    {
        bool Enabled { get; }
        TimerOptions Timer { get; }
        string OutcomingQueue { get; }
        int GetMeasuresInterval { get; }
        bool NotAggregatedData { get; }
        string OutcomingQueueVehicleTag { get; }
    }

}
