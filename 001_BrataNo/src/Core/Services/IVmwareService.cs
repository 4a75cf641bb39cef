using System;
using BrataNo.Core.Common.Wrapper.DataRequest;

namespace BrataNo.Core.Services
{
    public interface IVmwareService
    {
        event EventHandler VmwareInstallationSuccess;

        event EventHandler VmwareInstallationError;

        event EventHandler VmwareInstallationNeedsRestart;

        event EventHandler VmwareLaunchSuccess;

        event EventHandler VmwareLaunchError;

        event EventHandler VmwareLaunchProgress;

        bool IsLauncherInstalled();

        bool IsUpToDate(JsonUpgradeAppData versioningData);

        void InstallOrUpdateLauncher(JsonUpgradeAppData vmwareData);

        void LaunchVmwareResource(JsonProtocolLaunchRequest request);
    }
}
