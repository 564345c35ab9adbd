/*
 * Runs a test detection unit as two child processes over a temp copy of the build output's Device
 * folder: snmpsimd as the SNMP agent and pyftpdlib as the FTP server. Each listens on a free
 * loopback port. Tests read the SNMP settings, the FTP port and the FTP folder from the fixture.
 * The constructor waits for the agent to answer a walk before returning. The assembly attribute
 * turns off parallel test runs, so fixtures of different test classes do not overlap.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Braroro.Elvovia.TC.Libs.Abstractions.SnmpClient;
using Braroro.Elvovia.TC.Omnia.Ntcip1206.Lib.Snmp;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Ntcip1206.Tests
{
    /// <summary>
    /// The detection unit: snmpsim serving the Device/*.snmprec files (one per community) and pyftpdlib serving a folder,
    /// both on 127.0.0.1 and free ports, stopped with the fixture.
    /// </summary>
    public sealed class Device : IDisposable
    {
        private readonly Process snmp;
        private readonly Process ftp;
        private readonly string data;

        public Device()
        {
            // One folder holds the copied .snmprec files, the snmpsim cache and the ftp subfolder,
            // so Dispose can delete it all at once.
            data = Directory.CreateTempSubdirectory("device").FullName;
            FtpRoot = Directory.CreateDirectory(Path.Combine(data, "ftp")).FullName;
            foreach (var file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Device"))) File.Copy(file, Path.Combine(data, Path.GetFileName(file)));
            // Full rights on the whole tree, so that snmpsimd can still read the data and write
            // its cache after switching to nobody.
            Process.Start("chmod", $"-R a+rwx {data}").WaitForExit();
            // snmpsim serves the data file whose name matches the community, so "public" selects
            // the public file among the copies.
            Snmp = new SnmpClientConfiguration { Host = "127.0.0.1", Port = FreePort(SocketType.Dgram), Community = "public", Version = SnmpVersion.Two };
            FtpPort = FreePort(SocketType.Stream);
            // Only when the tests run as root is snmpsimd told to switch to user nobody and group
            // nogroup.
            var user = Environment.UserName == "root" ? " --process-user=nobody --process-group=nogroup" : "";
            snmp = Start("snmpsimd", $"--data-dir={data} --cache-dir={data}/cache --agent-udpv4-endpoint=127.0.0.1:{Snmp.Port}{user}");
            ftp = Start("/usr/bin/python3", $"-m pyftpdlib -i 127.0.0.1 -p {FtpPort} -u user -P pass -d {FtpRoot}");
            var client = new SnmpClientNtcip1206(Snmp);
            // Polls at most 60 times, 250 ms apart (about 15 s), stopping at the first non-null
            // Walk result. If the agent never answers, the constructor still returns and the
            // failure shows in the tests.
            for (var i = 0; i < 60 && client.Walk("1.3.6.1.4.1.1206.4.2.9.5.5") == null; i++) Thread.Sleep(250);
        }

        public SnmpClientConfiguration Snmp { get; }

        public int FtpPort { get; }

        public string FtpRoot { get; }

        /// <summary>Starts a host program; its output is read and dropped.</summary>
        public static Process Start(string file, string arguments)
        {
            // Both output streams are redirected and read asynchronously with no handler attached.
            // The output is dropped, and a full pipe cannot block the child.
            var process = Process.Start(new ProcessStartInfo(file, arguments) { RedirectStandardOutput = true, RedirectStandardError = true });
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            return process;
        }

        /// <summary>
        /// Binding to port 0 makes the OS pick an unused port. The socket is closed when the method
        /// returns, and only the number is passed on.
        /// </summary>
        public static int FreePort(SocketType type)
        {
            using var socket = new Socket(AddressFamily.InterNetwork, type, type == SocketType.Dgram ? ProtocolType.Udp : ProtocolType.Tcp);
            socket.Bind(new IPEndPoint(IPAddress.Loopback, 0));
            return ((IPEndPoint)socket.LocalEndPoint).Port;
        }

        /// <summary>
        /// Stops only the agent; the FTP server keeps running. The agent is not restarted, so it
        /// stays down for the rest of this fixture's life.
        /// </summary>
        public void StopSnmp()
        {
            snmp.Kill(true);
            snmp.WaitForExit();
        }

        public void Dispose()
        {
            // Skips processes that have already exited, such as the agent after StopSnmp.
            foreach (var process in new[] { snmp, ftp }.Where(p => !p.HasExited))
            {
                process.Kill(true);
                process.WaitForExit();
            }
            Directory.Delete(data, true);
        }
    }
}
