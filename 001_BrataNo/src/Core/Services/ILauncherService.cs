using BrataNo.Core.Configuration;
using BrataNo.Core.Common.Wrapper.DataRequest;
using BrataNo.Core.Common.CommonTypes.Launcher;
using System;
using System.Threading.Tasks;
using BrataNo.Core.Logger;

namespace BrataNo.Core.Services
{
    /// <summary>
    /// Common contract for launcher back ends, implemented by JukeboxLauncherService and
    /// SccmLauncherService. InstallLauncher and UpdateLauncher report their results through the
    /// events, not through the returned Task. The Jukebox implementation catches its own exceptions
    /// and raises LauncherInstallationError instead of faulting the Task.
    /// </summary>
    public interface ILauncherService
    {
        /// <summary>
        /// /// Occurs when launcher installation ends successfully.
        /// </summary>
        event EventHandler<LauncherInstalledEventArgs> LauncherInstalled;


        /// <summary>
        /// Occurs if an error occurs during launcher installation.
        /// </summary>
        event EventHandler LauncherInstallationError;


        /// <summary>
        /// Occurs when launcher installation has started.
        /// </summary>
        event EventHandler LauncherInstallingOrUpdating;


        /// <summary>
        /// Occurs when launcher's installation changes (e.g. begins downloading installation msi)
        /// </summary>
        event EventHandler<LauncherInstallationProgressChangeEventArgs> LauncherInstallationProgressChange;


        /// <summary>
        /// Occurs when launcher updating ends successfully.
        /// </summary>
        event EventHandler<LauncherUpdatedEventArgs> LauncherUpdated;


        /// <summary>
        /// Installs launcher if it is not already installed.
        /// </summary>
        /// <param name="versioningData">Version data containing information of package that is to be downloaded.</param>
        /// <returns>Return Task object.</returns>
        Task InstallLauncher(JsonUpgradeAppData versioningData);


        /// <summary>
        /// Checks if launcher is up to date, and updates it to the latest version if not.
        /// </summary>
        /// <param name="versioningData">Version data containing information of package that is to be downloaded.</param>
        /// <returns>Return Task object.</returns>
        Task UpdateLauncher(JsonUpgradeAppData versioningData);


        /// <summary>
        /// Checks if Launcher is installed on users machine.
        /// </summary>
        /// <returns>True if Launcher is installed, false otherwise.</returns>
        bool IsLauncherInstalled();


        /// <summary>
        /// Checks if launcher is up to date. returns true or false to indicate the state.
        /// </summary>
        /// <param name="versioningData">Version data containing the minimum required version.</param>
        /// <returns>True if Launcher is up to date, false otherwise.</returns>
        bool IsUpToDate(JsonUpgradeAppData versioningData);
    }
}
