using Braroro.Elvovia.TC.Libs.Abstractions.Config;
using Braroro.Elvovia.TC.Libs.Abstractions.Util;

namespace Braroro.Elvovia.TC.Omnia.Ntcip1206Adapter.Config
{
	/// <summary>
	/// TaskAssetAlignment configuration
	/// </summary>
	[ConfigSection("TaskAssetAlignment")]
    public class TaskAssetAlignmentConfig: ITaskAssetAlignmentConfig
    {
        /// <inheritdoc/>
        public bool Enabled { get; set; }
        /// <inheritdoc/>
        public TimerOptions Timer { get; set; }
        /// <inheritdoc/>
        public string QueueArchive { get; set; }
        /// <inheritdoc/>
        public string SystemUID { get; set; }
        /// <inheritdoc/>
        public int DetectorTypeId { get; set; }
        
	}
}
