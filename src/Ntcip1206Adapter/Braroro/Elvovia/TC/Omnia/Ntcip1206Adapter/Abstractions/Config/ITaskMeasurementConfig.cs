using Braroro.Elvovia.TC.Libs.Abstractions.Util;

namespace Braroro.Elvovia.TC.Omnia.Ntcip1206Adapter.Abstractions.Config
{
    /// <summary>
    /// Task measurement config
    /// </summary>
    public interface ITaskMeasurementConfig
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
        /// OutcomingQueue
        /// </summary>
        string OutcomingQueue { get; }
        /// <summary>
        /// GetMeasuresInterval
        /// </summary>
        int GetMeasuresInterval { get; }
        /// <summary>
        /// GetConnectionValuesInterval
        /// </summary>
        int GetConnectionValuesInterval { get; }
        /// <summary>
        /// NotAggregatedData
        /// </summary>
         bool NotAggregatedData { get; }
        /// <summary>
        /// OutcomingQueueVehicleTag
        /// </summary>
         string OutcomingQueueVehicleTag { get; }
    }
}
