using Braroro.Elvovia.TC.Libs.Abstractions.Util;

namespace Braroro.Elvovia.TC.Omnia.Ntcip1206Adapter.Config
{
    /// <summary>
    /// TaskAssetAlignment configuration
    /// </summary>
    public interface ITaskAssetAlignmentConfig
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
        /// QueueArchive
        /// </summary>
        string QueueArchive { get; }
        /// <summary>
        /// SystemUID
        /// </summary>
        string SystemUID { get; }
        /// <summary>
        /// DetectorTypeId
        /// </summary>
        int DetectorTypeId { get; }
    }
}
