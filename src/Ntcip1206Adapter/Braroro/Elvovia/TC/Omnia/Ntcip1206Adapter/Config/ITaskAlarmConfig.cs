using Braroro.Elvovia.TC.Libs.Abstractions.Util;

namespace Braroro.Elvovia.TC.Omnia.Ntcip1206Adapter.Config
{
    /// <summary>
    /// TaskAlarm
    /// </summary>
    public interface ITaskAlarmConfig
    {
        /// <summary>
        /// Enabled
        /// </summary>
        bool Enabled { get; }
        /// <summary>
        /// Timer
        /// </summary>
        TimerOptions Timer { get; }
        /// <summary>
        /// StatusUpId
        /// </summary>
        int StatusUpId { get; }
    }
}
