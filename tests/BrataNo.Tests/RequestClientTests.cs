extern alias launcher;

using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using Xunit;
using AsynchronousClient = launcher::BrataNo.Core.RequestClient.Program.AsynchronousClient;

namespace BrataNo.Tests
{
    /// <summary>
    /// The elmerixhub:// handler. Mono has no logon SID, so the SID in each request is empty here.
    /// </summary>
    public class RequestClientTests
    {
        private static int RunLauncher(string workingDirectory)
        {
            var launcher = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(TestEnvironment.TestFolder, "JallaTiaLauncher.exe") + "\" elmerixhub://QUJDRA==x")
            {
                WorkingDirectory = workingDirectory,
                UseShellExecute = false,
            });
            Assert.True(launcher.WaitForExit(60000));
            return launcher.ExitCode;
        }

        [Fact]
        public void LauncherStartsTheClientWithThePreparedRequestAndOutlivesAMissingInstallFolder()
        {
            string installFolder = TestEnvironment.NewFolder("client");
            string received = Path.Combine(installFolder, "arguments.txt");
            string client = Path.Combine(installFolder, "JallaTia.exe");
            File.WriteAllText(client, "#!/bin/sh\necho \"$@\" > '" + received + "'\n");
            Process.Start("chmod", "+x " + client).WaitForExit();
            TestEnvironment.SetElmerixValue("InstallDir", installFolder);
            try
            {
                Assert.Equal(0, RunLauncher(TestEnvironment.TestFolder));
            }
            finally
            {
                TestEnvironment.SetElmerixValue("InstallDir", null);
            }

            Assert.Equal(new[] { "QUJDRA==username:<EOF>" }, TestEnvironment.WaitForLines(received, 1));
            Assert.Equal(0, RunLauncher(TestEnvironment.NewFolder("no-install-folder")));
        }

        [Fact]
        public void RequestIsForwardedToThePortNamedByTheLockFile()
        {
            using (var monitor = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                int port = ((IPEndPoint)monitor.Client.LocalEndPoint).Port;
                var program = Activator.CreateInstance(typeof(AsynchronousClient).Assembly.GetType("BrataNo.Core.RequestClient.Program.Program"));
                var extractPortNumber = program.GetType().GetMethod("ExtractPortNumber", BindingFlags.Instance | BindingFlags.NonPublic);
                string lockFile = Path.Combine(TestEnvironment.Root, "s2aa" + port + "_S-1-5-5-0-4711.lck");

                AsynchronousClient.SendData("elmerixhub://QUJDRA==x", (int)extractPortNumber.Invoke(program, new object[] { lockFile }), false);

                monitor.Client.ReceiveTimeout = 10000;
                var from = new IPEndPoint(IPAddress.Any, 0);
                Assert.Equal("QUJDRA==username:<EOF>", Encoding.UTF8.GetString(monitor.Receive(ref from)));
            }
        }
    }
}
