using System;
using System.Diagnostics;
using System.Threading.Tasks;
using BrataNo.Core.Common.Wrapper.DataRequest;
using BrataNo.Core.Configuration;
using BrataNo.Core.Logger;
using BrataNo.Core.WinService;

namespace BrataNo.Core.Services
{
    /// <summary>
    /// The VMware Horizon client: its installation through the service and the launch of a
    /// vmware-view:// resource.
    /// </summary>
    public class VmwareService : IVmwareService
    {
        private const string VmwareDisplayName = "VMware Horizon Client";

        public event EventHandler VmwareInstallationSuccess;
        public event EventHandler VmwareInstallationError;
        public event EventHandler VmwareInstallationNeedsRestart;
        public event EventHandler VmwareLaunchSuccess;
        public event EventHandler VmwareLaunchError;
        public event EventHandler VmwareLaunchProgress;

        public VmwareService(ConfigurationBuilder configuration, ILogger logger)
        {
            Configuration = configuration;
            Logger = logger;
        }

        protected ConfigurationBuilder Configuration { get; private set; }

        protected ILogger Logger { get; private set; }

        public bool IsLauncherInstalled()
        {
            return ThirdPartyClient.InstalledVersion(VmwareDisplayName, out _) != null;
        }

        public bool IsUpToDate(JsonUpgradeAppData versioningData)
        {
            return ThirdPartyClient.IsUpToDate(ThirdPartyClient.InstalledVersion(VmwareDisplayName, out _), versioningData);
        }

        public void InstallOrUpdateLauncher(JsonUpgradeAppData vmwareData)
        {
            Task.Run(async () =>
            {
                try
                {
                    Logger.LogInformation(this, "Installing or updating the VMware client.");
                    string installer = await ThirdPartyClient.DownloadInstaller(vmwareData);
                    if (installer == null)
                    {
                        Logger.LogError(this, "Failed to download the VMware client installer.");
                        Raise(VmwareInstallationError);
                        return;
                    }
                    int exitCode;
                    using (var client = new AAWinService())
                    {
                        exitCode = client.InstallVmware(installer);
                    }
                    Logger.LogInformation(this, "VMware client installation ended with " + exitCode);
                    Raise(exitCode == 0 ? VmwareInstallationSuccess : exitCode > 0 ? VmwareInstallationNeedsRestart : VmwareInstallationError);
                }
                catch (Exception ex)
                {
                    Logger.LogException(this, "Exception caught while installing the VMware client.", ex);
                    Raise(VmwareInstallationError);
                }
            });
        }

        /// <summary>
        /// Opens the request's vmware-view:// message with the client registered for it.
        /// </summary>
        public void LaunchVmwareResource(JsonProtocolLaunchRequest request)
        {
            try
            {
                Raise(VmwareLaunchProgress);
                Logger.LogInformation(this, "Opening VMware resource.");
                Process.Start(new ProcessStartInfo(request.RequestBody.Parameters.Message) { UseShellExecute = true });
                Raise(VmwareLaunchSuccess);
            }
            catch (Exception ex)
            {
                Logger.LogException(this, "Exception caught while launching the VMware resource.", ex);
                Raise(VmwareLaunchError);
            }
        }

        private void Raise(EventHandler handler)
        {
            handler?.Invoke(this, EventArgs.Empty);
        }
    }
}
