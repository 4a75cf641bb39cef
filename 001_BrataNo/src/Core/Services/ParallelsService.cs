using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using BrataNo.Core.Common.Wrapper.DataRequest;
using BrataNo.Core.Configuration;
using BrataNo.Core.Logger;
using BrataNo.Core.WinService;

namespace BrataNo.Core.Services
{
    /// <summary>
    /// The Parallels client: its installation through the service, the RDP launch of its
    /// TSClient with the request's parameters and the launch of a tuxclient:// or prlclient://
    /// resource.
    /// </summary>
    public class ParallelsService : IParallelsService
    {
        private const string ParallelsDisplayName = "Parallels Client";
        private const string ParallelsClientExe = "TSClient.exe";

        public event EventHandler ParallelsInstallingOrUpdating;
        public event EventHandler ParallelsInstallationSuccess;
        public event EventHandler ParallelsInstallationError;
        public event EventHandler ParallelsInstallationNeedsRestart;
        public event EventHandler ParallelsInstallationProgress;
        public event EventHandler ParallelsUpgradingProgress;
        public event EventHandler ParallelsLaunchSuccess;
        public event EventHandler ParallelsLaunchError;
        public event EventHandler ParallelsLaunchProgress;

        public ParallelsService(ConfigurationBuilder configuration, ILogger logger)
        {
            Configuration = configuration;
            Logger = logger;
        }

        protected ConfigurationBuilder Configuration { get; private set; }

        protected ILogger Logger { get; private set; }

        public bool IsLauncherInstalled()
        {
            return ThirdPartyClient.InstalledVersion(ParallelsDisplayName, out _) != null;
        }

        public bool IsUpToDate(JsonUpgradeAppData versioningData)
        {
            return ThirdPartyClient.IsUpToDate(ThirdPartyClient.InstalledVersion(ParallelsDisplayName, out _), versioningData);
        }

        /// <summary>
        /// Installed, but below the hub's minimum version.
        /// </summary>
        public bool IsUpdateNeeded(JsonUpgradeAppData versioningData)
        {
            return IsLauncherInstalled() && !IsUpToDate(versioningData);
        }

        public void InstallOrUpdateLauncher(JsonUpgradeAppData parallelsData)
        {
            Task.Run(async () =>
            {
                try
                {
                    bool updating = IsLauncherInstalled();
                    Logger.LogInformation(this, (updating ? "Updating" : "Installing") + " the Parallels client.");
                    Raise(ParallelsInstallingOrUpdating);
                    Raise(updating ? ParallelsUpgradingProgress : ParallelsInstallationProgress);
                    string installer = await ThirdPartyClient.DownloadInstaller(parallelsData);
                    if (installer == null)
                    {
                        Logger.LogError(this, "Failed to download the Parallels client installer.");
                        Raise(ParallelsInstallationError);
                        return;
                    }
                    Raise(updating ? ParallelsUpgradingProgress : ParallelsInstallationProgress);
                    int exitCode;
                    using (var client = new AAWinService())
                    {
                        exitCode = client.InstallParallels(installer);
                    }
                    Logger.LogInformation(this, "Parallels client installation ended with " + exitCode);
                    Raise(exitCode == 0 ? ParallelsInstallationSuccess : exitCode > 0 ? ParallelsInstallationNeedsRestart : ParallelsInstallationError);
                }
                catch (Exception ex)
                {
                    Logger.LogException(this, "Exception caught while installing the Parallels client.", ex);
                    Raise(ParallelsInstallationError);
                }
            });
        }

        /// <summary>
        /// Starts the installed client's TSClient with the request's tsclient-params.
        /// </summary>
        public void LaunchParallelsResource(JsonParallelsRdpLaunchRequest request)
        {
            try
            {
                Raise(ParallelsLaunchProgress);
                string installLocation;
                if (ThirdPartyClient.InstalledVersion(ParallelsDisplayName, out installLocation) == null || string.IsNullOrEmpty(installLocation))
                {
                    Logger.LogError(this, "The Parallels client is not installed.");
                    Raise(ParallelsLaunchError);
                    return;
                }
                Process.Start(new ProcessStartInfo(Path.Combine(installLocation, ParallelsClientExe), request.RequestBody.Parameters.tsClientParams) { UseShellExecute = false });
                Raise(ParallelsLaunchSuccess);
            }
            catch (Exception ex)
            {
                Logger.LogException(this, "Exception caught while launching the Parallels RDP resource.", ex);
                Raise(ParallelsLaunchError);
            }
        }

        /// <summary>
        /// Opens the request's Tux or Prl client message with the client registered for it.
        /// </summary>
        public void LaunchParallelsResourceFromProtocol(JsonProtocolLaunchRequest request)
        {
            try
            {
                Raise(ParallelsLaunchProgress);
                Process.Start(new ProcessStartInfo(request.RequestBody.Parameters.Message) { UseShellExecute = true });
                Raise(ParallelsLaunchSuccess);
            }
            catch (Exception ex)
            {
                Logger.LogException(this, "Exception caught while launching the Parallels resource.", ex);
                Raise(ParallelsLaunchError);
            }
        }

        private void Raise(EventHandler handler)
        {
            handler?.Invoke(this, EventArgs.Empty);
        }
    }
}
