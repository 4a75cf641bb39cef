using System;
using System.Threading.Tasks;
using BrataNo.Core.Common.CommonTypes.Launcher;
using BrataNo.Core.Common.Wrapper.DataRequest;
using BrataNo.Core.Configuration;
using BrataNo.Core.Logger;

namespace BrataNo.Core.Services.LauncherService
{
    /// <summary>
    /// ILauncherService for SCCM App-V. InstallLauncher and UpdateLauncher complete at once and
    /// raise no event, so a caller waiting on LauncherInstalled or LauncherUpdated is never
    /// notified. Both checks return false whatever they are given.
    /// </summary>
    public class SccmLauncherService : ILauncherService
    {
        private ConfigurationBuilder m_configuration;
        private ILogger m_logger;


        /// <summary>
        /// Occurs when launcher installation ends successfully.
        /// </summary>
        public event EventHandler<LauncherInstalledEventArgs> LauncherInstalled;


        /// <summary>
        /// Occurs when launcher's installation changes (e.g. begins downloading installation msi)
        /// </summary>
        public event EventHandler<LauncherInstallationProgressChangeEventArgs> LauncherInstallationProgressChange;


        /// <summary>
        /// Occurs when launcher updating ends successfully.
        /// </summary>
        public event EventHandler<LauncherUpdatedEventArgs> LauncherUpdated;


        /// <summary>
        /// Occurs if an error occurs during launcher installation.
        /// </summary>
        public event EventHandler LauncherInstallationError;


        /// <summary>
        /// Occurs when launcher installation has started.
        /// </summary>
        public event EventHandler LauncherInstallingOrUpdating;


        /// <summary>
        /// Logger instance used by launcher service.
        /// </summary>
        public ILogger Logger { get; set; }


        /// <summary>
        /// Configuration builder instance used to retrieve settings from determined configuration files.
        /// </summary>
        public ConfigurationBuilder ConfigurationBuilder { get; set; }


        public SccmLauncherService(ConfigurationBuilder configuration, ILogger logger)
        {
            ConfigurationBuilder = configuration;
            Logger = logger;
        }


        /// <summary>
        /// SCCM App-V installation is not handled by this service.
        /// </summary>
        public async Task InstallLauncher(JsonUpgradeAppData versioningData)
        {
        }


        /// <summary>
        /// SCCM App-V updating is not handled by this service.
        /// </summary>
        public async Task UpdateLauncher(JsonUpgradeAppData versioningData)
        {
        }


        /// <summary>
        /// Reports SCCM App-V as not installed.
        /// </summary>
        /// <returns>Always false.</returns>
        public bool IsLauncherInstalled()
        {
            // Constant false, with no registry or file check.
            return false;
        }


        /// <summary>
        /// Reports SCCM App-V as not up to date.
        /// </summary>
        /// <returns>Always false.</returns>
        public bool IsUpToDate(JsonUpgradeAppData versioningData)
        {
            // Never reads versioningData, so null is accepted.
            return false;
        }
    }
}
