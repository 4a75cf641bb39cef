using System;
using BrataNo.Core.Common.Wrapper.DataRequest;

namespace BrataNo.Core.Services
{
    /// <summary>
    /// Parallels RDP install, update and launch. Every operation returns void or bool, so progress
    /// and results arrive only through the events below.
    /// </summary>
    public interface IParallelsService
    {
        event EventHandler ParallelsInstallingOrUpdating;

        event EventHandler ParallelsInstallationSuccess;

        event EventHandler ParallelsInstallationError;

        event EventHandler ParallelsInstallationNeedsRestart;

        event EventHandler ParallelsInstallationProgress;

        event EventHandler ParallelsUpgradingProgress;

        event EventHandler ParallelsLaunchSuccess;

        event EventHandler ParallelsLaunchError;

        event EventHandler ParallelsLaunchProgress;

        /// <summary>
        /// Checks if Parallels is installed on users machine.
        /// </summary>
        /// <returns>True if Parallels is installed, false otherwise.</returns>
        bool IsLauncherInstalled();

        /// <summary>
        /// Checks if launcher is up to date. returns true or false to indicate the state.
        /// </summary>
        /// <param name="versioningData">Version data containing the minimum required version.</param>
        /// <returns>True if Launcher is up to date, false otherwise.</returns>
        bool IsUpToDate(JsonUpgradeAppData versioningData);

        /// <summary>
        /// A single entry point covers both install and update, unlike the separate pair in
        /// ILauncherService.
        /// </summary>
        void InstallOrUpdateLauncher(JsonUpgradeAppData ParallelsData);

        /// <summary>
        /// Prepares .rdp file for resource laucnhing and repares manual .rdp file save if user does not have Parallels RDP Installed
        /// </summary>
        /// <param name="request">Launch request.</param>
        void LaunchParallelsResource(JsonParallelsRdpLaunchRequest request);

        /// <summary>
        /// Launch path for protocol requests, next to the .rdp request path above.
        /// </summary>
        void LaunchParallelsResourceFromProtocol(JsonProtocolLaunchRequest request);

        /// <summary>
        /// A separate check from IsUpToDate, though both take the same versioning data.
        /// </summary>
        bool IsUpdateNeeded(JsonUpgradeAppData versioningData);
    }
}
