/*
 * Gives callers an NTCIP 1206 SNMP client resolved from the container with a configuration they
 * supply. ResolveSnmpClientNtcip passes clientConfig to Resolve inside a tuple that pairs it with
 * the ISnmpClientConfiguration type.
 */
using Braroro.Elvovia.Libs.DependencyInjection;
using Braroro.Elvovia.TC.Libs.Abstractions.SnmpClient;
using Braroro.Elvovia.TC.Omnia.Ntcip1206.Lib.Snmp;
using Braroro.Elvovia.TC.Omnia.Ntcip1206Adapter.WorkerCache;

namespace Braroro.Elvovia.TC.Omnia.Ntcip1206Adapter
{
    internal static class DependencyFactoryExtensions
    {
        public static ISnmpClientNtcip1206 ResolveSnmpClientNtcip(this IDependencyResolver dependencyResolver,
                                                                  ISnmpClientConfiguration clientConfig)
            => dependencyResolver.Resolve<ISnmpClientNtcip1206>((typeof(ISnmpClientConfiguration),
                                                                 null,
                                                                 clientConfig));
    }
}
