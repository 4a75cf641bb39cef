using System;
using BrataNo.Core.Common.Wrapper.DataRequest;

namespace BrataNo.Core.Services
{
    /// <summary>
    /// Remote Desktop install, update and launch, with the same shape as IParallelsService. Results
    /// arrive through the events, and there is an extra event for the downloaded .rdp file.
    /// </summary>
    public interface IRemoteDesktopService
    {
        event EventHandler RemoteDesktopInstallingOrUpdating;

        event EventHandler RemoteDesktopInstallationSuccess;

        event EventHandler RemoteDesktopInstallationError;

        event EventHandler RemoteDesktopInstallationNeedsRestart;

        event EventHandler RemoteDesktopInstallationProgress;

        event EventHandler RemoteDesktopUpgradingProgress;

        event EventHandler RemoteDesktopLaunchSuccess;

        event EventHandler RemoteDesktopLaunchError;

        event EventHandler RemoteDesktopLaunchProgress;

        event EventHandler RemoteDesktopRdpFileDownloaded;

        /// <summary>
        /// Checks if Remote Desktop is installed on users machine.
        /// </summary>
        /// <returns>True if Remote Desktop is installed, false otherwise.</returns>
        bool IsLauncherInstalled();

        /// <summary>
        /// Checks if launcher is up to date. returns true or false to indicate the state.
        /// </summary>
        /// <param name="versioningData">Version data containing the minimum required version.</param>
        /// <returns>True if Remote Desktop is up to date, false otherwise.</returns>
        bool IsUpToDate(JsonUpgradeAppData versioningData);

        /// <summary>
        /// A single entry point covers both install and update, unlike the separate pair in
        /// ILauncherService.
        /// </summary>
        void InstallOrUpdateLauncher(JsonUpgradeAppData RemoteDesktopData);

        /// <summary>
        /// Prepares .ica file for resource laucnhing and repares manual .ica file save if user does not have Remote Desktop Installed
        /// </summary>
        /// <param name="request">Launch request.</param>
        void LaunchRemoteDesktopResource(JsonRemoteDesktopRdpLaunchRequest request);

        /// <summary>
        /// A separate check from IsUpToDate, though both take the same versioning data.
        /// </summary>
        bool IsUpdateNeeded(JsonUpgradeAppData versioningData);
    }
}
