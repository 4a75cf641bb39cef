/*
 * Checks update versions against the registry, downloads an update package with progress
 * reporting, and installs it through PackageManager and the Windows service, reporting each stage
 * through events. A version check sets m_version, which ApplyUpdatePackage sends to the service
 * after a successful install; a check therefore has to come before ApplyDownloadedPackage for the
 * version to be reported. Download failures become PackageDownloadError. Extraction and install
 * failures become PackageApplyError with false, including the errors that PackageManager raises
 * itself.
 */
using BrataNo.Core.Common.RegistryAccess;
using BrataNo.Core.Common.Wrapper.DataRequest;
using BrataNo.Core.Configuration;
using BrataNo.Core.Configuration.Product;
using BrataNo.Core.Logger;
using BrataNo.Core.Services.DataTransferService.Package;
using BrataNo.Core.WinService;
using Newtonsoft.Json;
using Utilities.Http;
using System;
using System.IO;
using Microsoft.Win32;
using System.Threading.Tasks;

namespace BrataNo.Core.Services.DataTransferService
{
    public class DataTransferService : BaseService, ITransferService 
    {
        /// <summary>
        /// Occurs when JSON data has been sent to back end.
        /// </summary>
        public event EventHandler ValidationDataSent;
        /// <summary>
        /// Occurs when package has been downloaded.
        /// </summary>
        public event EventHandler PackageDownloaded;
        /// <summary>
        /// Occurs when update package cannot be downloaded.
        /// </summary>
        public event EventHandler PackageDownloadError;
        /// <summary>
        /// Occurs when the downloaded package has been applied successfully.
        /// </summary>
        public event EventHandler PackageApplied;
        /// <summary>
        /// Occurs when the downloaded package cannot be applied.
        /// </summary>
        public event EventHandler<bool> PackageApplyError;
        /// <summary>
        /// Occurs when the package download progress changes.
        /// </summary>
        public event EventHandler<int> PackageDownloadProgressChanged;

        /// <summary>
        /// Set by either version check even when that check then returns false for an up-to-date
        /// install; read only after a successful install.
        /// </summary>
        private string m_version;

        private HttpClientWithProgress httpClientWithProgress;
        PackageManager m_packageManager;

        /// <summary>
        /// A folder under the user temp path; PackageManager empties it before each extraction.
        /// </summary>
        private string TemporaryUpdateFolder
        {
            get
            {
                return Path.Combine(Path.GetTempPath(), "BrataNoUpdateTemp");
            }
        }

        public DataTransferService(ConfigurationBuilder configuration, ILogger logger)
        {
            ConfigurationBuilder = configuration;
            Logger = logger;
            httpClientWithProgress = new HttpClientWithProgress();
        }

        public ILogger Logger { get; set; }

        public ConfigurationBuilder ConfigurationBuilder { get; set; }

        public void SendValidationData(Uri validationUri, JsonValidationDataRequest validationData)
        {
          
        }

        /// <summary>
        /// Returns true only when the installed version is strictly lower than packageVersion.
        /// Example: installed "2.0.5" against package "2.1.0" gives true. Installed "2.1" against
        /// "2.1.0" also gives true, because Version ranks the missing build part below 0.
        /// </summary>
        public bool CheckAppManagerPackageVersion(string packageVersion)
        {
            Logger.LogInformation(this, "Checking JallaTia Client Minimum version : " + packageVersion);

            string installedVersion = RegistryReader.ReadFromRegistry(RegistryConstants.ElmerixRegistryRoot,
               RegistryConstants.Version);

            Logger.LogInformation(this, "Currently installed JallaTia Client version : " + installedVersion);

            if (string.IsNullOrEmpty(packageVersion))
            {
                Logger.LogInformation(this, "No JallaTia upgrade package available. Skipping upgrade.");
                return false;
            }
            m_version = packageVersion;

            // new Version throws for null or for strings that are not two to four numeric parts.
            // Nothing in this method catches it, so a missing registry value reaches the caller as
            // an exception.
            Version minimumVersion = new Version(packageVersion);
            Version installedVersionValue = new Version(installedVersion);

            if (installedVersionValue.CompareTo(minimumVersion) >= 0)
            {
                Logger.LogInformation(this, "JallaTia Client already up-to-date. Skipping upgrade.");
                return false;
            }
            return true;
        }


        /// <summary>
        /// Applies the same rule as CheckAppManagerPackageVersion against the same registry value;
        /// only the log wording differs.
        /// </summary>
        public bool CheckPackageVersion(string packageVersion)
        {
            Logger.LogInformation(this, "Checking Updater package version : " + packageVersion);

            string installedVersion = RegistryReader.ReadFromRegistry(RegistryConstants.ElmerixRegistryRoot,
               RegistryConstants.Version);

            Logger.LogInformation(this, "Currently installed Updater version : " + installedVersion);

            if (string.IsNullOrEmpty(packageVersion))
            {
                Logger.LogInformation(this, "No Updater upgrade package available. Skipping upgrade.");
                return false;
            }
            m_version = packageVersion;

            Version minimumVersion = new Version(packageVersion);
            Version installedVersionValue = new Version(installedVersion);

            if (installedVersionValue.CompareTo(minimumVersion) >= 0)
            {
                Logger.LogInformation(this, "Updater already up-to-date. Skipping upgrade.");
                return false;
            }
            return true;
        }

        public async Task DownloadPackage(string downloadUrl, string outputLocation)
        {
            try
            {               
                Logger.LogInformation(this, "Started downloading update package from address : " + downloadUrl);
                // The client instance is reused across downloads; removing each handler before
                // adding it keeps exactly one subscription however many times this method is
                // called.
                httpClientWithProgress.ProgressChanged -= OnDownloadProgressChanged;
                httpClientWithProgress.ProgressChanged += OnDownloadProgressChanged;
                httpClientWithProgress.DownloadCompleted -= OnDownloadFileCompleted;
                httpClientWithProgress.DownloadCompleted += OnDownloadFileCompleted;
                // Success is reported only through DownloadCompleted, which raises
                // PackageDownloaded. Any exception, including one from the await, is logged and
                // becomes PackageDownloadError.
                await httpClientWithProgress.StartDownload(downloadUrl, outputLocation);
            }
            catch (Exception ex)
            {
                Logger.LogException(this, ex);
                AlertPackageDownloadError();
            }
        }

        /// <summary>
        /// Expects a zip at packageLocation; when extraction succeeds it continues straight into
        /// installation.
        /// </summary>
        public void ApplyDownloadedPackage(string packageLocation)
        {
            string installLocation = RegistryReader.ReadFromRegistry(RegistryConstants.ElmerixRegistryRoot, RegistryConstants.InstallDir);
            // A new manager is created on each call, so subscriptions from earlier calls do not
            // carry over.
            m_packageManager = new PackageManager(packageLocation, TemporaryUpdateFolder, installLocation, Logger);
            m_packageManager.PackageApplyProgressErrorChanged += new EventHandler(OnPackageApplyProgressErrorChanged);

            // When the package file is missing, ExtractPackage already raises its error event, so
            // for that case subscribers see PackageApplyError twice.
            if (!m_packageManager.ExtractPackage())
            {
                Logger.LogError(this, "Unable to extract Updater upgrade package");
                AlertPackageApplyError(false);
                return;
            }
            Logger.LogInformation(this, "Applying downloaded package completed");
            ApplyUpdatePackage();
        }

        private void ApplyUpdatePackage()
        {
            // VALID_STATUS (1) reports the version and raises PackageApplied. FATAL_STATUS (-1)
            // raises PackageApplyError here on top of the one PackageManager already raised.
            // INVALID_STATUS (-101) and any other value raise nothing here; the -101 cases were
            // already reported through PackageManager's error event.
            int result = m_packageManager.InstallPackage();
            if (result == StatusCommons.VALID_STATUS)
            {
                // Empty when ApplyDownloadedPackage ran without a prior version check on this
                // instance.
                if (!string.IsNullOrEmpty(m_version))
                {
                    Logger.LogInformation(this, "Sending UpdateVersion message to JallaTia service.");
                    using (Core.WinService.AAWinService client = new Core.WinService.AAWinService())
                    {
                        client.UpdateVersion(m_version);
                    }
                }
                AlertPackageApplied();
            }
            else if (result == StatusCommons.FATAL_STATUS)
            {
                Logger.LogError(this, "Installing Upgrade update package failed");
                AlertPackageApplyError(false);
            }
        }

        /// <summary>
        /// Maps every PackageManager error to PackageApplyError with restartRequired set to false.
        /// </summary>
        private void OnPackageApplyProgressErrorChanged(object sender, EventArgs e)
        {
            AlertPackageApplyError(false);
        }

        private void OnDownloadFileCompleted()
        {
            Logger.LogInformation(this, "Update package downloaded");
            AlertUpdateDownloadComplete();
        }

        private void OnDownloadProgressChanged(object sender, HttpClientEventArgs e)
        {
            AlertUpdateDownloadProgressChanged(Convert.ToInt32(e.ProgressPercentage));
        }

        private void AlertUpdateDownloadComplete()
        {
            // Copying the delegate to a local stops a subscriber that is removed between the null
            // check and the call from causing a NullReferenceException.
            EventHandler handler = PackageDownloaded;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private void AlertUpdateDownloadProgressChanged(int progressValue)
        {
            EventHandler<int> handler = PackageDownloadProgressChanged;
            if (handler != null)
            {
                handler(this, progressValue);
            }
        }

        private void AlertPackageApplied()
        {
            EventHandler handler = PackageApplied;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private void AlertPackageDownloadError()
        {
            EventHandler handler = PackageDownloadError;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private void AlertPackageApplyError(bool restartRequired)
        {
            EventHandler<bool> handler = PackageApplyError;
            if (handler != null)
            {
                handler(this, restartRequired);
            }
        }
    }
}
