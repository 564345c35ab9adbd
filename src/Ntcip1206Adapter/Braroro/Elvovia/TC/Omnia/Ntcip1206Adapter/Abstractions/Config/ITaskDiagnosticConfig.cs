using Braroro.Elvovia.TC.Libs.Abstractions.Util;

namespace Braroro.Elvovia.TC.Omnia.Ntcip1206Adapter.Abstractions.Config
{
    /// <summary>
    /// Task diagnostic config
    /// </summary>
    public interface ITaskDiagnosticConfig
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
        /// RecoveryTimerInterval
        /// </summary>
        int RecoveryTimerInterval { get; }
        /// <summary>
        /// StoreTimerInterval
        /// </summary>
        int StoreTimerInterval { get; }
    }
}
