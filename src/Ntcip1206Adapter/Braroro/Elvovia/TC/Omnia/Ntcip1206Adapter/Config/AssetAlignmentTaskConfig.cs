/*
 * Binds the "TaskAssetAlignment" configuration section to a settable class, exposed read-only
 * through IAssetAlignmentTaskConfig: an on/off switch, timer options, a queue name, a system UID
 * string and a detector type id.
 */
using Braroro.Elvovia.TC.Libs.Abstractions.Config;
using Braroro.Elvovia.TC.Libs.Abstractions.Util;

namespace Braroro.Elvovia.TC.Omnia.Ntcip1206Adapter.Config
{
    [ConfigSection("TaskAssetAlignment")]
    public class AssetAlignmentTaskConfig : IAssetAlignmentTaskConfig
    {
        public bool Enabled { get; set; }
        public TimerOptions Timer { get; set; }
        public string QueueArchive {get;set;}
        public string SystemUID { get; set; }
        public int DetectorTypeId { get; set; }
    }
    public interface IAssetAlignmentTaskConfig
    {
        bool Enabled { get; }
        TimerOptions Timer { get; }
        string QueueArchive { get; }
        /// <summary>
        /// Interface members are public by default, so the explicit modifier on these two changes
        /// nothing.
        /// </summary>
        public string SystemUID { get;}
        public int DetectorTypeId { get;}
    }
}
