using System;
using BrataNo.Core.Common.Wrapper.DataRequest;
using BrataNo.Core.Configuration;
using BrataNo.Core.Logger;

namespace BrataNo.Core.Services
{
    /// <summary>
    /// The VMware Horizon client: its installation through the service and the launch of a
    /// vmware-view:// resource.
    /// </summary>
    public class VmwareService : ThirdPartyClientService, IVmwareService
    {
        public event EventHandler VmwareInstallationSuccess;
        public event EventHandler VmwareInstallationError;
        public event EventHandler VmwareInstallationNeedsRestart;
        public event EventHandler VmwareLaunchSuccess;
        public event EventHandler VmwareLaunchError;
        public event EventHandler VmwareLaunchProgress;

        public VmwareService(ConfigurationBuilder configuration, ILogger logger) : base(configuration, logger, "VMware Horizon Client")
        {
        }

        public void InstallOrUpdateLauncher(JsonUpgradeAppData vmwareData)
        {
            InstallInBackground(vmwareData, (service, installer) => service.InstallVmware(installer), exitCode =>
                Raise(exitCode == 0 ? VmwareInstallationSuccess : exitCode > 0 ? VmwareInstallationNeedsRestart : VmwareInstallationError));
        }

        public void LaunchVmwareResource(JsonProtocolLaunchRequest request)
        {
            OpenProtocolMessage(request, VmwareLaunchProgress, VmwareLaunchSuccess, VmwareLaunchError);
        }
    }
}
