using Braroro.Elvovia.TC.Libs.Abstractions.Config;
using Braroro.Elvovia.TC.Libs.Abstractions.Util;
using Braroro.Elvovia.TC.Omnia.Ntcip1206Adapter.Abstractions.Config;

namespace Braroro.Elvovia.TC.Omnia.Ntcip1206Adapter.Config
{
	/// <summary>
	/// TaskMeasurement
	/// </summary>
	[ConfigSection("TaskMeasurement")]
    public class TaskMeasurementConfig: ITaskMeasurementConfig
    {
        /// <inheritdoc/>
        public bool Enabled { get; set; }
        /// <inheritdoc/>
        public TimerOptions Timer { get; set; }
        /// <inheritdoc/>
        public string OutcomingQueue { get; set; }
        /// <inheritdoc/>
        public int GetMeasuresInterval { get; set; }
        /// <inheritdoc/>
        public int GetConnectionValuesInterval { get; set; }
        /// <inheritdoc/>
        public bool NotAggregatedData { get; set; }
        /// <inheritdoc/>
        public string OutcomingQueueVehicleTag { get; set; }

    }
}
