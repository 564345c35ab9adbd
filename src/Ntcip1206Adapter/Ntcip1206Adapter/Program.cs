/*
 * Entry point that hands the adapter's shared DependencyFactory instance to the chassis'
 * ServiceProgram.Main and awaits it until it completes.
 */
using System.Threading.Tasks;
using Braroro.Elvovia.Libs.DependencyInjection;
using Braroro.Elvovia.TC.Libs.MicroserviceChassis;
using Braroro.Elvovia.TC.Omnia.Ntcip1206Adapter;

namespace Ntcip1206Adapter
{
    public static class Program
    {
        public static async Task Main()
        {
            await ServiceProgram.Main(DependencyFactory.Instance);
        }
    }
}
