/*
 * Binds the "OmniaServerRestClientConfig" section to a class that holds one REST endpoint string,
 * exposed read-only through its interface.
 */
using Braroro.Elvovia.TC.Libs.Abstractions.Config;

namespace Braroro.Elvovia.TC.Omnia.Ntcip1206Adapter.Config
{
    [ConfigSection("OmniaServerRestClientConfig")]
    public class OmniaServerRestClientConfig : IOmniaServerRestClientConfig
    {
        public string OmniaRestEndpoint { get; set; }
    }

    public interface IOmniaServerRestClientConfig
    {
        string OmniaRestEndpoint { get; }
    }

}
