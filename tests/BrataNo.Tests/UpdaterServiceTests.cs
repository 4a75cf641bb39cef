extern alias service;

using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Microsoft.Win32;
using Xunit;
using StatusCommons = service::JallaTiaUpdaterService.Common.StatusCommons;
using UpdaterContractService = service::JallaTiaUpdaterService.Contract.UpdaterContractService;

namespace BrataNo.Tests
{
    /// <summary>
    /// The service's commands, carried out by a new UpdaterContractService for each message as
    /// JallaTiaService.Parse does. The pipe itself does not run under Mono.
    /// </summary>
    public class UpdaterServiceTests
    {
        private static object Value(string key, string name)
        {
            using (var subKey = Registry.LocalMachine.OpenSubKey(key))
            {
                return subKey?.GetValue(name);
            }
        }

        [Fact]
        public void ServiceStartExcludesTheInstallFolderFromWindowsDefenderOnWindows10Only()
        {
            string log = Path.Combine(TestEnvironment.NewFolder("defender"), "launch.log");
            Environment.SetEnvironmentVariable("LAUNCH_LOG", log);
            TestEnvironment.SetElmerixValue("InstallDir", "/opt/elmerix");
            try
            {
                using (var windows = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion"))
                {
                    windows.SetValue("CurrentMajorVersionNumber", 6, RegistryValueKind.DWord);
                    new service::JallaTiaUpdaterService.JallaTiaService().Dispose();
                    windows.SetValue("CurrentMajorVersionNumber", 10, RegistryValueKind.DWord);
                    new service::JallaTiaUpdaterService.JallaTiaService().Dispose();
                    windows.DeleteValue("CurrentMajorVersionNumber");
                }
            }
            finally
            {
                TestEnvironment.SetElmerixValue("InstallDir", null);
            }

            Assert.Equal(new[] { "powershell.exe -NoProfile -NonInteractive -Command Add-MpPreference -ExclusionPath '/opt/elmerix'" }, File.ReadAllLines(log));
        }

        [Fact]
        public void RegistryCommandsWriteWhereTheClientReadsAndTellWhetherTheInstitutionChanged()
        {
            Assert.True(new UpdaterContractService().SaveBaseUrl("http://127.0.0.1:1/first/"));
            Assert.Equal("http://127.0.0.1:1/first/", Value(@"Software\Elmerix", "BaseUrl"));

            Assert.True(new UpdaterContractService().SaveInstitutionIdAndUrl("inst-9", "http://127.0.0.1:1/second/"));
            Assert.False(new UpdaterContractService().SaveInstitutionIdAndUrl("inst-9", "http://127.0.0.1:1/second/"));
            Assert.True(new UpdaterContractService().SaveInstitutionIdAndUrl("inst-10", "http://127.0.0.1:1/second/"));
            Assert.Equal("inst-10", Value(@"Software\Elmerix", "InstitutionId"));

            Assert.True(new UpdaterContractService().SetUpCitrixRegistry());
            Assert.Equal("1", Value(@"Software\Citrix\Dazzle", "InitialRefreshMinMs"));
            Assert.Equal("1", Value(@"Software\WOW6432Node\Citrix\Dazzle", "InitialRefreshMaxMs"));

            new UpdaterContractService().UpdateVersion("1.2.3");
            Assert.Equal("1.2.3", Value(@"Software\Elmerix", "Version"));
            Assert.Equal("1.2.3", Value(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\{16BC8577-44BE-4FD3-B2E4-AE0D855C970C}", "DisplayVersion"));
        }

        [Fact]
        public void GuidIsGeneratedOnceAndKept()
        {
            using (var key = Registry.LocalMachine.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion"))
            {
                key.DeleteValue("S2WindowsId", false);
            }

            Assert.True(new UpdaterContractService().GenerateAndSaveGuid());
            var first = (string)Value(@"Software\Microsoft\Windows\CurrentVersion", "S2WindowsId");
            Assert.True(new UpdaterContractService().GenerateAndSaveGuid());

            Assert.True(Guid.TryParse(first, out _));
            Assert.Equal(first, Value(@"Software\Microsoft\Windows\CurrentVersion", "S2WindowsId"));
        }

        [Fact]
        public void PortsAreAllocatedPerUserAcrossContractObjects()
        {
            string userA = "S-1-5-5-0-" + Guid.NewGuid().ToString("N"), userB = userA + "-b", userC = userA + "-c";
            int start;
            using (var probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                start = ((IPEndPoint)probe.Client.LocalEndPoint).Port;
            }

            int portA = new UpdaterContractService().GenerateAndSavePort(userA, start);
            Assert.True(portA >= start);
            Assert.Equal(portA, new UpdaterContractService().GenerateAndSavePort(userA, start));
            int portB = new UpdaterContractService().GenerateAndSavePort(userB, start);
            Assert.True(portB > portA);

            new UpdaterContractService().RefreshPortAssociationAccessTime(userA);
            Assert.Equal(portA, new UpdaterContractService().GenerateAndSavePort(userA, start));

            new UpdaterContractService().DeletePortAssociation(userA);
            Assert.Equal(portA, new UpdaterContractService().GenerateAndSavePort(userC, start));

            new UpdaterContractService().DeletePortAssociation(userB);
            new UpdaterContractService().DeletePortAssociation(userC);
        }

        [Fact]
        public void FilePackageIsCopiedOverTheInstallation()
        {
            string package = TestEnvironment.NewFolder("package"), installation = TestEnvironment.NewFolder("installation");
            Directory.CreateDirectory(Path.Combine(package, "Languages"));
            File.WriteAllText(Path.Combine(package, "JallaTia.exe"), "new client");
            File.WriteAllText(Path.Combine(package, "Languages", "English.xml"), "new texts");
            File.WriteAllText(Path.Combine(installation, "JallaTia.exe"), "old client");

            Assert.Equal(StatusCommons.VALID_STATUS, new UpdaterContractService().InstallFilePackage(package, installation));
            Assert.Equal("new client", File.ReadAllText(Path.Combine(installation, "JallaTia.exe")));
            Assert.Equal("new texts", File.ReadAllText(Path.Combine(installation, "Languages", "English.xml")));

            Assert.Equal(StatusCommons.INVALID_STATUS, new UpdaterContractService().InstallFilePackage(Path.Combine(package, "missing"), installation));
        }

        [Fact]
        public void MsiInstallsPassMsiexecSuccessAndMapFailuresToANegativeCode()
        {
            string log = Path.Combine(TestEnvironment.NewFolder("msiexec"), "msiexec.log");
            Environment.SetEnvironmentVariable("MSIEXEC_LOG", log);
            try
            {
                Environment.SetEnvironmentVariable("MSIEXEC_EXIT_CODE", "0");
                Assert.Equal(0, new UpdaterContractService().InstallPlayer("/tmp/player.msi"));
                Assert.Equal(0, new UpdaterContractService().InstallRemoteDesktop("/tmp/remotedesktop.msi"));
                Environment.SetEnvironmentVariable("MSIEXEC_EXIT_CODE", "1603");
                Assert.Equal(-101, new UpdaterContractService().InstallVmware("/tmp/vmware.msi"));

                Environment.SetEnvironmentVariable("MSIEXEC_EXIT_CODE", "0");
                TestEnvironment.SetElmerixValue("ExternalUpdaterInstallDir", @"C:\Program Files\Elmerix\Updater\");
                using (var product = Registry.LocalMachine.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\{0a0b0c0d-0000-0000-0000-000000000001}"))
                {
                    product.SetValue("InstallLocation", @"C:\Program Files\Elmerix\Updater");
                }
                Assert.Equal(0, new UpdaterContractService().UninstallUpgradeApp());
            }
            finally
            {
                Environment.SetEnvironmentVariable("MSIEXEC_EXIT_CODE", null);
                TestEnvironment.SetElmerixValue("ExternalUpdaterInstallDir", null);
            }

            Assert.Equal(new[]
            {
                "/i /tmp/player.msi /qn /norestart",
                "/i /tmp/remotedesktop.msi /qn /norestart",
                "/i /tmp/vmware.msi /qn /norestart",
                "/x {0a0b0c0d-0000-0000-0000-000000000001} /qn /norestart",
            }, File.ReadAllLines(log));
        }

        [Fact]
        public async System.Threading.Tasks.Task ThumbprintIsLookedUpAtTheHubByMd5()
        {
            TestEnvironment.SetElmerixValue("BaseUrl", HubStandIn.Address + "/hub/");
            var hub = new service::JallaTiaUpdaterService.Utilities.Http.HubHttpClient();

            Assert.Equal("a1b2c3d4e5f60718293a4b5c6d7e8f9012345678", await hub.RetrieveThumbprintForFile("9e107d9d372bb6826bd81d3542a419d6"));
            Assert.Null(await hub.RetrieveThumbprintForFile("00000000000000000000000000000000"));
        }
    }
}
