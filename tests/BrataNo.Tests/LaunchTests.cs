extern alias client;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using client::BrataNo.Core.Common.Wrapper.DataRequest;
using client::BrataNo.Core.Services;
using client::BrataNo.Core.Services.ComService;
using client::BrataNo.Core.Services.LauncherServiceFactory;
using client::BrataNo.Core.Services.ParallelsServiceFactory;
using client::BrataNo.Core.Services.RemoteDesktopServiceFactory;
using client::BrataNo.Core.Services.VmwareServiceFactory;
using client::Utilities.LocalApplicationLauncher;
using Microsoft.Win32;
using Newtonsoft.Json;
using Xunit;

namespace BrataNo.Tests
{
    /// <summary>
    /// Each kind of launch through the service that Program.Main registers for it, against the hub
    /// stand-in and Mono's registry; the programs launched are the stand-ins in stubs/bin.
    /// </summary>
    public class LaunchTests
    {
        private const string Uninstall = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\";
        private static readonly JsonUpgradeAppData Versions = new JsonUpgradeAppData { MinimumVersion = "8.1.0", LatestVersion = "8.2.0" };
        private readonly string m_launchLog = Path.Combine(TestEnvironment.NewFolder("launch"), "launch.log");

        public LaunchTests()
        {
            Environment.SetEnvironmentVariable("LAUNCH_LOG", m_launchLog);
            TestEnvironment.SetElmerixValue("InstitutionId", "inst-1");
        }

        private static void SetProduct(string key, string displayName, string version, string installLocation = null)
        {
            if (version == null)
            {
                Registry.LocalMachine.DeleteSubKeyTree(Uninstall + key, false);
                return;
            }
            using (var product = Registry.LocalMachine.CreateSubKey(Uninstall + key))
            {
                product.SetValue("DisplayName", displayName);
                product.SetValue("DisplayVersion", version);
                product.SetValue("InstallLocation", installLocation ?? "");
            }
        }

        private static T Request<T>(string applicationType, string requestData)
        {
            return JsonConvert.DeserializeObject<T>(ClientServices.Request("application-launch", applicationType, requestData));
        }

        [Fact]
        public void CloudpagingLaunchRunsThePlayerOnEachDownloadedTokenAndFailsOnARefusedToken()
        {
            var com = ClientServices.Create(new ComServiceFactory(ClientServices.Configuration, ClientServices.Logger));
            var events = new List<string>();
            var done = new TaskCompletionSource<bool>();
            com.MachineInfoGathered += (s, e) => events.Add("machine");
            com.DependenciesLaunched += (s, e) => events.Add("dependencies");
            com.TokenFileDownloaded += (s, e) => events.Add("token");
            com.MainApplicationAdded += (s, e) => { events.Add("main"); done.TrySetResult(true); };
            com.LaunchError += (s, e) => { events.Add("error"); done.TrySetResult(false); };
            string launchUrl = HubStandIn.Address + "/hub/client-action-response";
            string Launch(string license) => "{\"launch-url\":\"" + launchUrl + "\",\"launch-agent\":\"JukeboxPlayer.exe\",\"launch-command\":\"/launch\",\"launch-data\":{\"application_id\":\"" + license + "\",\"delivery_method_id\":\"7\"}";
            var request = Request<JsonVirtualLaunchRequest>("jukebox", Launch("license-1") + ",\"dependencies\":[" + Launch("dependency-1") + "}]}");

            com.ExecuteCloudpagingLaunchRequest(request, new JsonDeviceInfo { DeviceName = "device" });

            Assert.True(ClientServices.Await(done));
            Assert.Equal(new[] { "machine", "dependencies", "token", "main" }, events);
            var launches = TestEnvironment.WaitForLines(m_launchLog, 2);
            Assert.Equal(2, launches.Length);
            Assert.StartsWith("JukeboxPlayer.exe /launch ", launches[1]);
            Assert.Equal(new byte[] { 0x0A, 0xFF, 0x10 }, File.ReadAllBytes(launches[1].Substring("JukeboxPlayer.exe /launch ".Length)));

            events.Clear();
            done = new TaskCompletionSource<bool>();
            com.ExecuteCloudpagingLaunchRequest(Request<JsonVirtualLaunchRequest>("jukebox", Launch("license-unknown") + "}"), new JsonDeviceInfo());
            Assert.False(ClientServices.Await(done));
            Assert.Equal(new[] { "machine", "dependencies", "error" }, events);
        }

        [Fact]
        public async Task PlayerIsUpToDateFromItsMinimumVersionAndAnInstalledOneGoesOnToItsUpdate()
        {
            var launcher = ClientServices.Create(new LauncherServiceFactory(ClientServices.Configuration, ClientServices.Logger));
            var player = new JsonUpgradeAppData { MinimumVersion = "9.1.0", LatestVersion = "9.2.0" };
            using (var product = Registry.ClassesRoot.CreateSubKey(@"Installer\Products\C7BF6F322E1CB194191A40145D91B17C"))
            {
                product.SetValue("Version", 151060480);
            }
            var installed = new List<bool>();
            launcher.LauncherInstalled += (s, e) => installed.Add(e.ToExecuteUpdate && e.VersioningData == player);
            await launcher.InstallLauncher(player);
            Registry.ClassesRoot.DeleteSubKeyTree(@"Installer\Products\C7BF6F322E1CB194191A40145D91B17C", false);
            Assert.Equal(new[] { true }, installed);

            string key = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Products\C7BF6F322E1CB194191A40145D91B17C\InstallProperties";
            Registry.LocalMachine.DeleteSubKeyTree(key, false);
            Assert.False(launcher.IsUpToDate(player));

            foreach (var (version, upToDate) in new[] { ("9.0.9", false), ("9.1", false), ("9.1.0", true), ("10.0.0", true) })
            {
                using (var properties = Registry.LocalMachine.CreateSubKey(key))
                {
                    properties.SetValue("DisplayVersion", version);
                }
                Assert.True(upToDate == launcher.IsUpToDate(player), version);
            }
            Registry.LocalMachine.DeleteSubKeyTree(key, false);
        }

        [Fact]
        public void VmwareAndParallelsAreCheckedAgainstTheMinimumVersionNotReinstalledWhenUpToDateAndProtocolLaunchNeedsARegisteredClient()
        {
            var vmware = ClientServices.Create(new VmwareServiceFactory(ClientServices.Configuration, ClientServices.Logger));
            var parallels = ClientServices.Create(new ParallelsServiceFactory(ClientServices.Configuration, ClientServices.Logger));
            SetProduct("{vmware-test}", "VMware Horizon Client", null);
            SetProduct("{parallels-test}", "Parallels Client", null);
            Assert.False(vmware.IsLauncherInstalled());
            Assert.False(parallels.IsUpdateNeeded(Versions));

            SetProduct("{vmware-test}", "VMware Horizon Client", "8.0.3");
            SetProduct("{parallels-test}", "Parallels Client (x64)", "8.0.3");
            Assert.True(vmware.IsLauncherInstalled());
            Assert.False(vmware.IsUpToDate(Versions));
            Assert.True(parallels.IsUpdateNeeded(Versions));

            SetProduct("{vmware-test}", "VMware Horizon Client", "8.1.0");
            SetProduct("{parallels-test}", "Parallels Client (x64)", "8.1.0");
            Assert.True(vmware.IsUpToDate(Versions));
            Assert.True(parallels.IsUpToDate(Versions));
            Assert.False(parallels.IsUpdateNeeded(Versions));
            var installed = new TaskCompletionSource<bool>();
            vmware.VmwareInstallationSuccess += (s, e) => installed.TrySetResult(true);
            vmware.VmwareInstallationError += (s, e) => installed.TrySetResult(false);
            vmware.InstallOrUpdateLauncher(Versions);
            Assert.True(ClientServices.Await(installed));

            var events = new List<string>();
            vmware.VmwareLaunchProgress += (s, e) => events.Add("progress");
            vmware.VmwareLaunchSuccess += (s, e) => events.Add("success");
            vmware.VmwareLaunchError += (s, e) => events.Add("error");
            vmware.LaunchVmwareResource(Request<JsonProtocolLaunchRequest>("protocol", "{\"message\":\"vmware-view://unregistered.example/desktop\",\"product\":\"vmware-view\"}"));
            Assert.Equal(new[] { "progress", "error" }, events);

            SetProduct("{vmware-test}", null, null);
            SetProduct("{parallels-test}", null, null);
        }

        [Fact]
        public void ParallelsRdpLaunchRunsTheInstalledClientWithTheRequestsParameters()
        {
            var parallels = ClientServices.Create(new ParallelsServiceFactory(ClientServices.Configuration, ClientServices.Logger));
            var events = new List<string>();
            parallels.ParallelsLaunchSuccess += (s, e) => events.Add("success");
            parallels.ParallelsLaunchError += (s, e) => events.Add("error");
            var request = Request<JsonParallelsRdpLaunchRequest>("parallels-rdp-win", "{\"tsclient-params\":\"-s ras.example -a Notepad\"}");

            SetProduct("{parallels-test}", "Parallels Client", null);
            parallels.LaunchParallelsResource(request);
            SetProduct("{parallels-test}", "Parallels Client", "18.1.0", Path.Combine(TestEnvironment.RepositoryRoot, "stubs", "bin"));
            parallels.LaunchParallelsResource(request);
            var launches = TestEnvironment.WaitForLines(m_launchLog, 1);
            SetProduct("{parallels-test}", null, null);

            Assert.Equal(new[] { "error", "success" }, events);
            Assert.Equal(new[] { "TSClient.exe -s ras.example -a Notepad" }, launches);
        }

        [Fact]
        public void RemoteDesktopStatusFollowsTheMachineInstallation()
        {
            var remoteDesktop = ClientServices.Create(new RemoteDesktopServiceFactory(ClientServices.Configuration, ClientServices.Logger));
            var data = new JsonUpgradeAppData { MinimumVersion = "1.2.0" };
            string upgradeCodes = @"SOFTWARE\Classes\Installer\UpgradeCodes\15E4D53F33F0C6248B8AE3FCA4BDCFF5";
            string properties = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Products\rdproduct\InstallProperties";
            // Mono has no user SID, so this user's products lie under UserData\\Products; this
            // one has no display name.
            string userProduct = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UserData\\Products\other-product";
            Registry.LocalMachine.CreateSubKey(userProduct + @"\InstallProperties").Dispose();
            Registry.LocalMachine.DeleteSubKeyTree(upgradeCodes, false);
            Assert.False(remoteDesktop.IsLauncherInstalled());
            Registry.LocalMachine.DeleteSubKeyTree(userProduct, false);

            using (var codes = Registry.LocalMachine.CreateSubKey(upgradeCodes))
            {
                codes.SetValue("rdproduct", "");
            }
            foreach (var (version, upToDate) in new[] { ("1.1.9", false), ("1.2.0", true) })
            {
                using (var install = Registry.LocalMachine.CreateSubKey(properties))
                {
                    install.SetValue("DisplayVersion", version);
                }
                Assert.True(remoteDesktop.IsLauncherInstalled());
                Assert.Equal(upToDate, remoteDesktop.IsUpToDate(data));
                Assert.Equal(!upToDate, remoteDesktop.IsUpdateNeeded(data));
            }
            Registry.LocalMachine.DeleteSubKeyTree(upgradeCodes, false);
        }

        [Fact]
        public void LocalApplicationIsFoundByEachApplicationTypeAndAMissingOneIsAnError()
        {
            string folder = TestEnvironment.NewFolder("local-app");
            string marker = Path.Combine(folder, "started.log");
            string application = Path.Combine(folder, "app.sh");
            File.WriteAllText(application, "#!/bin/sh\necho \"$*\" >> '" + marker + "'\n");
            System.Diagnostics.Process.Start("chmod", "+x " + application).WaitForExit();
            using (var appPath = Registry.LocalMachine.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\App Paths\app.sh"))
            {
                appPath.SetValue("", application);
            }
            SetProduct("{local-app-test}", "Local App", "1.0", folder);
            var launcher = new LocalApplicationLauncher(ClientServices.Logger);
            var events = new List<string>();
            launcher.ApplicationLaunchSuccess += (s, e) => events.Add("success");
            launcher.ApplicationLaunchError += (s, e) => events.Add("error");

            launcher.ExecuteLaunchRequest(Request<JsonLocalLaunchRequest>("local", "{\"launch-exe\":\"" + application + "\",\"launch-parameters\":\"local\"}"));
            launcher.ExecuteLaunchRequest(Request<JsonLocalLaunchRequest>("local-app-path", "{\"launch-exe\":\"app.sh\",\"launch-parameters\":\"app-path\"}"));
            launcher.ExecuteLaunchRequest(Request<JsonLocalLaunchRequest>("local-installer-key", "{\"launch-exe\":\"app.sh\",\"installer-key\":\"{local-app-test}\",\"launch-parameters\":\"installer-key\"}"));
            launcher.ExecuteLaunchRequest(Request<JsonLocalLaunchRequest>("local", "{\"launch-exe\":\"" + Path.Combine(folder, "missing.exe") + "\"}"));
            var started = TestEnvironment.WaitForLines(marker, 3);
            SetProduct("{local-app-test}", null, null);

            Assert.Equal(new[] { "success", "success", "success", "error" }, events);
            Assert.Equal(new[] { "app-path", "installer-key", "local" }, started.OrderBy(l => l));
        }
    }
}
