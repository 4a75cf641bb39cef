using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace BrataNo.Tests
{
    /// <summary>
    /// The hub stand-in from stubs/Hub, started once for the test run on a free loopback port with
    /// its shipped data file and a download folder of the tests' own.
    /// </summary>
    public static class HubStandIn
    {
        public static readonly string Files = TestEnvironment.NewFolder("hub-files");
        public static readonly string Address;
        private static readonly Process Process;

        static HubStandIn()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Address = "http://127.0.0.1:" + port;
            string hub = Path.Combine(TestEnvironment.RepositoryRoot, "stubs", "Hub");
            Process = Process.Start(new ProcessStartInfo("mono", "Hub.exe " + port + " hub-data.json \"" + Files + "\"")
            {
                WorkingDirectory = Path.Combine(hub, "bin", "Debug", "net48"),
                UseShellExecute = false,
                RedirectStandardOutput = true,
            });
            Process.StandardOutput.ReadLine();
            new Thread(() => { while (Process.StandardOutput.ReadLine() != null) { } }) { IsBackground = true }.Start();
            AppDomain.CurrentDomain.DomainUnload += (sender, e) => Process.Kill();
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => Process.Kill();
        }
    }
}
