using System;
using System.Diagnostics;
using System.IO;
using BrataNo.Core.Common.Wrapper.DataRequest;
using BrataNo.Core.Configuration;
using BrataNo.Core.Logger;

namespace BrataNo.Core.Services
{
    /// <summary>
    /// The Parallels client: its installation through the service, the RDP launch of its
    /// TSClient with the request's parameters and the launch of a tuxclient:// or prlclient://
    /// resource.
    /// </summary>
    public class ParallelsService : ThirdPartyClientService, IParallelsService
    {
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

        public ParallelsService(ConfigurationBuilder configuration, ILogger logger) : base(configuration, logger, "Parallels Client")
        {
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
            Raise(ParallelsInstallingOrUpdating);
            Raise(IsLauncherInstalled() ? ParallelsUpgradingProgress : ParallelsInstallationProgress);
            InstallInBackground(parallelsData, (service, installer) => service.InstallParallels(installer), exitCode =>
                Raise(exitCode == 0 ? ParallelsInstallationSuccess : exitCode > 0 ? ParallelsInstallationNeedsRestart : ParallelsInstallationError));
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
                if (InstalledVersion(out installLocation) == null || string.IsNullOrEmpty(installLocation))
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

        public void LaunchParallelsResourceFromProtocol(JsonProtocolLaunchRequest request)
        {
            OpenProtocolMessage(request, ParallelsLaunchProgress, ParallelsLaunchSuccess, ParallelsLaunchError);
        }
    }
}
