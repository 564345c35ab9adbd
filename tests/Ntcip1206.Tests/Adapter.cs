/*
 * Sets up a running adapter host for one test, with all its outside connections pointed at
 * test-owned resources: a fresh temp folder for the status map, broker files and SQLite database,
 * and a Python central-server process on a free TCP port. The constructor writes the asset list,
 * starts the server, builds the host with extra command-line settings, then polls the server until
 * it answers. Tests inspect results through the host's services, the broker's JSON files under the
 * folder, and the server's HTTP routes. Dispose releases them in order: host, then server process
 * tree, then folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Braroro.Elvovia.TC.Libs.Abstractions.DataPersistence;
using Braroro.Elvovia.TC.Libs.Abstractions.ServiceHosting;
using Braroro.Elvovia.TC.Libs.MicroserviceChassis;
using Braroro.Elvovia.TC.Omnia.Ntcip1206Adapter;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Ntcip1206.Tests
{
    /// <summary>
    /// The adapter as DependencyFactory wires it, with its own status map file, broker folder,
    /// SQLite file and central-server stand-in; the device is the given fixture.
    /// </summary>
    public sealed class Adapter : IDisposable
    {
        /// <summary>
        /// Uid of the default unit asset; tests use it to look up the unit's status, alarms and
        /// measurement rows.
        /// </summary>
        public const string Unit = "00000000-0000-0000-0000-000000000100";
        private readonly IHost host;
        private readonly System.Diagnostics.Process central;
        /// <summary>
        /// Picked once, before the server starts, so the same number goes to the server's argument
        /// and to the REST endpoint setting.
        /// </summary>
        private readonly int centralPort = Device.FreePort(SocketType.Stream);

        public Adapter(Device device, IEnumerable<object> detectors, object[] units = null, params string[] settings)
        {
            Folder = Directory.CreateTempSubdirectory("adapter").FullName;
            // The default is one unit with Id 100 and ExternalId "DU1"; Detector links to a unit
            // by this Id (100 unless told otherwise), not by its uid.
            units ??= new[] { UnitAsset(device, 100, "DU1", Unit) };
            // The status map is one JSON array: the units first, then the detectors.
            File.WriteAllText(Path.Combine(Folder, "statusmap.json"), JsonConvert.SerializeObject(units.Concat(detectors)));
            // Five levels above the test binaries' folder; the central-server script is looked up
            // under stubs/hosts there.
            var root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../.."));
            central = Device.Start("python3", $"{root}/stubs/hosts/central_server.py {centralPort}");
            // The caller's extra settings, such as
            // --TaskMeasurementProcess:NotAggregatedData=true, come before the four that point the
            // adapter at this test's files and server.
            host = ServiceProgram.CreateHost(DependencyFactory.Instance, settings.Concat(new[]
            {
                $"--StatusMap:AssetFile={Folder}/statusmap.json",
                $"--MessageBroker:Folder={Folder}/broker",
                $"--SQLite:ConnectionString=Data Source={Folder}/adapter.db",
                $"--OmniaServerRestClientConfig:OmniaRestEndpoint=http://127.0.0.1:{centralPort}",
            }).ToArray());
            // Polls at most 40 times, 250 ms apart (about 10 s). Status returns null while the
            // server cannot be reached. If the wait runs out, the constructor still returns
            // normally.
            for (var i = 0; i < 40 && Status(Unit) == null; i++) Thread.Sleep(250);
        }

        public string Folder { get; }

        /// <summary>
        /// The parameters give the adapter the fixture's SNMP and FTP ports on loopback. The FTP
        /// credentials match the -u user -P pass that Device passes to pyftpdlib. The file path
        /// pattern yields names like data_&lt;yyyyMMddHHmm&gt;.ber, matching the file
        /// MeasurementJobTests writes. The system and protocol arguments let a test make units the
        /// cache should skip.
        /// </summary>
        public static object UnitAsset(Device device, int id, string externalId, string uid, string system = "ntcip1206-system", string protocol = "NTCIP_1206") => new
        {
            Id = id, Uid = uid, ExternalId = externalId, SystemUid = system, Type = "TrafficDetectionUnit",
            MeasurementClassifications = new[] { "light", "heavy" },
            Parameters = new object[]
            {
                new { Key = "PROTOCOL_TYPE", Value = protocol }, new { Key = "IP_ADDRESS", Value = "127.0.0.1" },
                new { Key = "SNMP", Value = device.Snmp.Port.ToString() }, new { Key = "SNMP_COMMUNITY", Value = "public" },
                new { Key = "FTP_ADDRESS", Value = "127.0.0.1" }, new { Key = "FTP_PORT", Value = device.FtpPort.ToString() },
                new { Key = "FTP_USERNAME", Value = "user" }, new { Key = "FTP_PASSWORD", Value = "pass" },
                new { Key = "NTCIP1206_FilePath", Value = "/data_{date:yyyyMMddHHmm}.ber" }, new { Key = "NTCIP1206_AggregationPeriod", Value = "60" },
            }
        };

        /// <summary>
        /// The detector's Uid is "uid-" plus its ExternalId, which is what the tests later match as
        /// AssociatedAsset. The detectionunitid parameter names the unit's numeric Id as text.
        /// </summary>
        public static object Detector(string externalId, int unitId = 100, string system = "ntcip1206-system") => new
        {
            Uid = "uid-" + externalId, ExternalId = externalId, SystemUid = system, Type = "TrafficDetector",
            Parameters = new[] { new { Key = "detectionunitid", Value = unitId.ToString() } }
        };

        public T Service<T>() => host.Services.GetRequiredService<T>();

        /// <summary>
        /// Returns the instance registered in the host, so rows added here are the ones the
        /// adapter's tasks read, and the reverse.
        /// </summary>
        public IRepository<T> Repository<T>() where T : class, new() => Service<IRepository<T>>();

        /// <summary>One timer tick of the registered task T.</summary>
        public void Tick<T>() where T : HostedServiceBase
        {
            // Single throws unless exactly one hosted service of type T is registered.
            var task = host.Services.GetServices<IHostedService>().OfType<T>().Single();
            // Calls the base class's non-public timer handler with a null argument. The task's
            // work runs once on demand, without waiting for its timer.
            typeof(HostedServiceBase).GetMethod("OnTimerElapsed", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(task, new object[] { null });
        }

        /// <summary>The messages sent to the broker queue, oldest first.</summary>
        public JObject[] Messages(string queue)
        {
            var folder = Path.Combine(Folder, "broker", queue);
            // Ordering by file name puts the oldest first. The broker names each file with a UTC
            // time to the millisecond, then a six-digit running count. A queue that never got a
            // message has no folder and yields an empty array.
            return Directory.Exists(folder) ? Directory.GetFiles(folder).OrderBy(f => f).Select(f => JObject.Parse(File.ReadAllText(f))).ToArray() : Array.Empty<JObject>();
        }

        /// <summary>What the central-server stand-in holds for the asset, null while it is not up.</summary>
        public JObject Status(string uid)
        {
            try
            {
                using var http = new HttpClient();
                // GetStringAsync throws on a refused connection and on a non-success status.
                // Through .Result both arrive as an AggregateException, caught below. Bad JSON is
                // not caught.
                return JObject.Parse(http.GetStringAsync($"http://127.0.0.1:{centralPort}/assets/TrafficDetectionUnit/{uid}/status").Result);
            }
            catch (AggregateException)
            {
                return null;
            }
        }

        public void Post(string uid, object alarms)
        {
            using var http = new HttpClient();
            // The body is {"Alarms": alarms}; EnsureSuccessStatusCode throws if the server rejects
            // it.
            http.PostAsync($"http://127.0.0.1:{centralPort}/assets/TrafficDetectionUnit/{uid}/alarms", new StringContent(JsonConvert.SerializeObject(new { Alarms = alarms }))).Result.EnsureSuccessStatusCode();
        }

        public void Dispose()
        {
            // Kill(true) below stops the whole server process tree. Deleting the folder last
            // removes the status map, broker files and database together.
            host.Dispose();
            if (!central.HasExited) central.Kill(true);
            Directory.Delete(Folder, true);
        }
    }
}
