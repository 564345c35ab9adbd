/*
 * Binds the "DetectorsCache" configuration section to a settable class, read through
 * IDetectorsCacheConfig: a flag for the adapter cache, a device type string and a system UID.
 */
using Braroro.Elvovia.TC.Libs.Abstractions.Config;

namespace Braroro.Elvovia.TC.Omnia.Ntcip1206Adapter.Config
{
    [ConfigSection("DetectorsCache")]
    public class DetectorsCacheConfig : IDetectorsCacheConfig
    {
        public bool EnableAdapterCache { get; set; }
        public string DeviceType { get; set; }
        public string SystemUID { get; set; }
    }

    public interface IDetectorsCacheConfig
    {
        bool EnableAdapterCache { get; }
        string DeviceType { get; }
        string SystemUID { get; }
    }

}
