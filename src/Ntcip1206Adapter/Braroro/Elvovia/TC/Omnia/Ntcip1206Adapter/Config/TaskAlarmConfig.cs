using Braroro.Elvovia.TC.Libs.Abstractions.Config;
using Braroro.Elvovia.TC.Libs.Abstractions.Util;

namespace Braroro.Elvovia.TC.Omnia.Ntcip1206Adapter.Config
{
	/// <summary>
	/// TaskAlarm
	/// </summary>
	[ConfigSection("TaskAlarm")]
    public class TaskAlarmConfig: ITaskAlarmConfig
    {
        /// <inheritdoc/>
        public bool Enabled { get; set; }
        /// <inheritdoc/>
        public TimerOptions Timer { get; set; }
        /// <inheritdoc/>
        public int StatusUpId { get; set; }

    }
}
