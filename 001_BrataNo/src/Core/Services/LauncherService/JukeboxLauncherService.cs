using System;
using Microsoft.Win32;
using System.Diagnostics;
using System.IO;
using BrataNo.Core.Configuration;
using BrataNo.Core.Common.CommonTypes.Launcher;
using BrataNo.Core.Common.Wrapper.DataRequest;
using Utilities.Http;
using BrataNo.Core.Common.RegistryAccess;
using BrataNo.Core.Logger;
using System.Threading;
using System.Threading.Tasks;

namespace BrataNo.Core.Services.LauncherService
{

    /// <summary>
    /// Installs and updates the Jukebox player through WinService.AAWinService, because this
    /// process cannot run the msi itself. InstallLauncher and UpdateLauncher never return a result
    /// and never fault their Task. Every outcome, including exceptions, is reported through the
    /// events below, so subscribe before calling.
    /// </summary>
    public class JukeboxLauncherService : ILauncherService
    {
        /// <summary>
        /// Local path of the downloaded msi. DownloadLauncherInstallation sets it,
        /// StartUpdateLauncher may replace it after renaming, and the thread-pool callbacks read
        /// it. A second download started before a callback runs overwrites the path that callback
        /// will use.
        /// </summary>
        private string m_downloadPath;

        // registry key that contains Jukebox player's installed version number
        private const string DisplayName = "DisplayName";
        private const string ProductName = "ProductName";
        // registry key that is associated with Jukebox player
        private const string JukeboxPlayerRegistryName = "Cloudpaging Player";
        /// <summary>
        /// Process name without ".exe", which is the form Process.GetProcessesByName expects.
        /// </summary>
        private const string JukeboxPlayerProcessName = "JukeboxPlayer";

        private const string JukeboxPlayerX86InstallerName = "Application Jukebox Player.msi";
        private const string JukeboxPlayerX64InstallerName = "Application Jukebox Player x64.msi";

        /// <summary>
        /// Versions are split on this character and compared token by token as integers.
        /// </summary>
        private const char VersionSeparator = '.';


        /// <summary>
        /// Occurs when Jukebox player installation ends successfully.
        /// </summary>
        public event EventHandler<LauncherInstalledEventArgs> LauncherInstalled;


        /// <summary>
        /// Occurs when Jukebox player installation has started.
        /// </summary>
        public event EventHandler LauncherInstallingOrUpdating;


        /// <summary>
        /// Occurs if an error occurs during Jukebox player installation.
        /// </summary>
        public event EventHandler LauncherInstallationError;


        /// <summary>
        /// Occurs when Jukebox player's installation changes (e.g. begins downloading installation msi)
        /// </summary>
        public event EventHandler<LauncherInstallationProgressChangeEventArgs> LauncherInstallationProgressChange;


        /// <summary>
        /// Occurs when Jukebox player updating ends successfully.
        /// </summary>
        public event EventHandler<LauncherUpdatedEventArgs> LauncherUpdated;


        /// <summary>
        /// Logger instance used by launcher service.
        /// </summary>
        public ILogger Logger { get; set; }


        /// <summary>
        /// Configuration builder instance used to retrieve settings from determined configuration files.
        /// </summary>
        public ConfigurationBuilder ConfigurationBuilder { get; set; }

        
        /// <summary>
        /// Initializes a new instance of the JukeboxLauncherService
        /// </summary>
        /// <param name="configuration">Reference to configuration builder object.</param>
        /// <param name="logger">Logger instance used by launcher service.</param>
        public JukeboxLauncherService(ConfigurationBuilder configuration, ILogger logger)
        {
            ConfigurationBuilder = configuration;
            Logger = logger;
        }


        /// <summary>
        /// Installs Jukebox player if it is not already installed.
        /// </summary>
        public async Task InstallLauncher(JsonUpgradeAppData versioningData)
        {
            try
            {
                // A missing player starts a fresh install. An installed player raises
                // LauncherInstalled with ToExecuteUpdate true and the versioning data attached,
                // and leaves any update to the subscriber.
                if (IsJukeboxPlayerInstalled() == false)
                {
                    AlertLauncherInstallingOrUpdating();
                    Logger.LogInformation(this, "Jukebox player is not installed. Downloading instalation...");
                    // Passing false means StartInstallLauncher runs when the download completes.
                    await DownloadLauncherInstallation(GetOsSpecificDownloadPath(versioningData), false);
                }
                else
                {
                    Logger.LogInformation(this, "Jukebox player is installed.");
                    AlertLauncherInstalled(true, versioningData, false);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(this, "Exception caught while installing Jukebox player.", ex);
                // Exceptions stop here and become LauncherInstallationError, so the returned Task
                // does not fault.
                AlertLauncherInstallationError();
            }
        }


        /// <summary>
        /// Checks if Jukebox player installation is older then the minimally required version, and updates it to the latest version if that is the case.
        /// </summary>
        public async Task UpdateLauncher(JsonUpgradeAppData versioningData)
        {
            try
            {
                Logger.LogInformation(this, "Updating Jukebox player...");
                // A null MinimumVersion or LatestVersion throws here, and the catch below turns it
                // into LauncherInstallationError.
                var minimumData = versioningData.MinimumVersion.Split(VersionSeparator);
                var latestData = versioningData.LatestVersion.Split(VersionSeparator);
                string currentVersion = GetCurrentVersionNumber(); // version of jukebox currently installed

                // Null means neither product code has a DisplayVersion. This is reported as
                // LauncherUpdated with no restart, not as an error.
                if (currentVersion == null)
                {
                    Logger.LogError(this, "Jukebox player is not installed to the system.");
                    AlertLauncherUpdated(false);
                    return;
                }

                string[] currentData = currentVersion.Split(VersionSeparator);

                Logger.LogInformation(this, "Current Jukebox version is: " + currentVersion + ". Minimal Jukebox version is: " + versioningData.MinimumVersion);

                // True when the minimum is above the installed version; for example, minimum 9.2
                // against current 9.1 starts an update.
                if (IsNewerVersion(minimumData, currentData) == true)
                {
                    AlertLauncherInstallingOrUpdating();
                    Logger.LogInformation(this, "Closing Jukebox player in order to start update.");

                    // kill all other instances of jukebox because uninstallation/installation won't work if jukebox is still running
                    var processes = Process.GetProcessesByName(JukeboxPlayerProcessName);

                    // WaitForExit follows Kill so that the msi never starts while a player process
                    // is still shutting down.
                    foreach (var process in processes)
                    {
                        process.Kill();
                        process.WaitForExit();
                    }

                    // The update path hands the finished download to StartUpdateLauncher, which
                    // may rename the file before installing.
                    Logger.LogInformation(this, "Updating Jukebox player. Downloading instalation...");

                    // Start download process for updated Jukebox player
                    await DownloadLauncherInstallation(GetOsSpecificDownloadPath(versioningData), true);
                }
                else
                {
                    // An up-to-date player also raises LauncherUpdated(false), so subscribers get
                    // the same event whether or not an update ran.
                    Logger.LogInformation(this, "Jukebox player does not need to be updated.");
                    AlertLauncherUpdated(false);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(this, "Exception caught while updating Jukebox player.", ex);
                AlertLauncherInstallationError();
            }
        }


        /// <summary>
        /// Checks if Jukebox player is installed.
        /// </summary>
        public bool IsLauncherInstalled()
        {
            return IsJukeboxPlayerInstalled();
        }


        /// <summary>
        /// Checks if Jukebox player is up to date. returns true or false to indicate the state.
        /// </summary>
        /// <returns>True if Jukebox player is up to date, false otherwise.</returns>
        public bool IsUpToDate(JsonUpgradeAppData versioningData)
        {
            // Same test as UpdateLauncher but without a catch, so a missing or non-numeric version
            // token throws to the caller.
            var minimumData = versioningData.MinimumVersion.Split(VersionSeparator);
            string currentVersion = GetCurrentVersionNumber();

            // A player that is not installed counts as not up to date.
            if (currentVersion == null)
            {
                return false;
            }

            string[] currentData = currentVersion.Split(VersionSeparator);

            if (IsNewerVersion(minimumData, currentData))
            {
                return false;
            }

            return true;
        }


        /// <summary>
        /// Downloads Jukebox player installation msi from remote server using the specified download path.
        /// </summary>
        /// <param name="webDownloadPath">Web address of location at which latest released Jukebox player installation is stored.</param>
        /// <param name="updating">Flag that indicates if Jukebox player is downloaded as an update or an initial installation.</param>
        private async Task DownloadLauncherInstallation(string webDownloadPath, bool updating)
        {
            HttpClientWithProgress downloader;

            try
            {
                AlertLauncherInstallationProgressChange("Downloading Jukebox player.");
		        // Keeps only the part after the last '/' and puts it in the temp folder; for
		        // example, "a/b/player.msi" becomes "<temp>player.msi". Path.GetTempPath ends with
		        // a separator, so plain concatenation works. With no '/', LastIndexOf gives -1 and
		        // the whole string becomes the file name.
		        m_downloadPath = Path.GetTempPath() + webDownloadPath.Substring(webDownloadPath.LastIndexOf('/') + 1);

                // The completion handler is attached before StartDownload, and the client is
                // disposed once the await returns.
                using (downloader = new HttpClientWithProgress(webDownloadPath, m_downloadPath))
                {
                    Logger.LogInformation(this, "Started downloading instalation Jukebox player's installation... download path is: " + m_downloadPath);

                    // The handler chosen here decides the path. The update path renames the msi to
                    // match the installed package before running it, and the install path does
                    // not.
                    if (updating)
                    {
                        downloader.DownloadCompleted += StartUpdateLauncher;
                    }
                    else
                    {
                        downloader.DownloadCompleted += StartInstallLauncher;
                    }

                    await downloader.StartDownload();
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(this, "Error while downloading Jukebox player installation.", ex);
                AlertLauncherInstallationError();
            }
        }


        /// <summary>
        /// Asynchronously starts Jukebox player installation.
        /// </summary>
        private void StartInstallLauncher()
        {
            try
            {
                AlertLauncherInstallationProgressChange("Installing Jukebox player.");
                Logger.LogInformation(this, "Started installing Jukebox player...");
                // The service call blocks until msiexec ends, so it runs on the thread pool. This
                // catch covers only the queuing, and errors inside the callback are handled there.
                ThreadPool.QueueUserWorkItem(new WaitCallback(InstallLauncherCallback));
            }
            catch (Exception)
            {
                AlertLauncherInstallationError();
            }
        }


        /// <summary>
        /// Updates Jukebox player on local machine using the Window Service.
        /// </summary>
        private void StartUpdateLauncher() 
        {
            try
            {

                //Search the original package name for Jukebox player. First under the first product code and then under the second one.
                var originalPackage = RegistryReader.ReadFromRegistry("SOFTWARE\\Classes\\Installer\\Products\\C7BF6F322E1CB194191A40145D91B17C\\SourceList", "PackageName");
                if (originalPackage == null)
                    originalPackage = RegistryReader.ReadFromRegistry("SOFTWARE\\Classes\\Installer\\Products\\C7BF6F322E1CB194191A40145D91B18C\\SourceList", "PackageName");

                // Update the file name for the Jukebox msi because MSIExec tool uses the original name during the update and it fails if the 
                //name has changed.
                var downloadPackage = Path.GetFileName(m_downloadPath);
                Logger.LogInformation(this, "Original msi name is: " + originalPackage + " downloaded msi name is: " + m_downloadPath);
                // Only file names are compared, with case-sensitive String.Equals. A name that
                // differs only in case is still renamed.
                if (originalPackage.Equals(downloadPackage) == false)
                {

                    //Rename the file
                    string newPath = Path.GetDirectoryName(m_downloadPath) + Path.DirectorySeparatorChar + originalPackage;
                    //If target file already exist. Then delete it.
                    if (File.Exists(newPath))
                    {
                        // File.Move throws if the target already exists, so any earlier copy is
                        // removed first.
                        File.Delete(newPath);
                    }

                    File.Move(m_downloadPath, newPath);
                    //Update the Jukebox msi file name 
                    m_downloadPath = newPath;

                    Logger.LogInformation(this, "Msi file renamed. New file name is: " + newPath);
                }

                AlertLauncherInstallationProgressChange("Installing Jukebox player.");
                Logger.LogInformation(this, "Started updating Jukebox player...");
                // Queued only after m_downloadPath points at the renamed file, because the
                // callback reads that field rather than a captured path.
                ThreadPool.QueueUserWorkItem(new WaitCallback(UpdateLauncherCallback));
            }
            catch (Exception)
            {
                AlertLauncherInstallationError();
            }
        }


        /// <summary>
        /// Callback that executes Jukebox player Service for uninstall and installation task.
        /// </summary>
        /// <param name="state">State object.</param>
        private void InstallLauncherCallback(object state)
        {
            try
            {
                Logger.LogInformation(this, "Sending InstallPlayer message to JallaTia service with path : " + m_downloadPath);

                //Send the streaming player package path to the Service.
                // BrataNo is not allowed to directly execute the msi because Streaming player requires elevated permissions.
                int status = -1; 
                using (var winService = new WinService.AAWinService())
                {
                    status = winService.InstallPlayer(m_downloadPath);
                }

                // The service status is read as an msiexec exit code: 0 is success, 3010 is
                // success that needs a restart, and anything else is failure. -1 remains only if
                // the call never assigned it.
                if (status == 0)
                {
                    Logger.LogInformation(this, "msiexec successfully completed installation.");

                    // after successfully installation registry keys are not writen. we have to write them manually, otherwise Browser Service won't work
                    Logger.LogInformation(this, "Writing registry keys for Jukebox player.");
                    SetupJukeboxRegistryConfiguration();

                    // An install result carries no versioning data and ToExecuteUpdate false.
                    AlertLauncherInstalled(false, null, false);
                }
                else if (status == 3010)
                {
                    // On this path the Jukebox registry keys are not written, unlike on the status
                    // 0 path.
                    Logger.LogInformation(this, "msiexec successfully completed installation, but restart is required.");

                    AlertLauncherInstalled(false, null, true);
                }
                else
                {
                    Logger.LogInformation(this, "msiexec failed to complete installation. Error code is: " + status);
                    AlertLauncherInstallationError();
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(this, "Exception caught while running msiexec to install Jukebox player.", ex);
                AlertLauncherInstallationError();
            }
        }

        /// <summary>
        /// Write custom registry keys to configure the Streaming player mode
        /// </summary>
        private void SetupJukeboxRegistryConfiguration()
        {
            // All three values are written as DWORD 1 under HKEY_LOCAL_MACHINE.
            Logger.LogInformation(this, "from APP:JUKEBOX registry WRITER triggered");

            //Turn off Link and Play feature
            RegistryWriter.WriteToRegistry(Microsoft.Win32.Registry.LocalMachine, RegistryConstants.StreamingCoreSettingsKey, RegistryConstants.StreamingCoreDisableLocalPagingProperty, 1, RegistryValueKind.DWord);
            //Allow LocalSystem, this is required to launch Jukebox during boot (during load apps).
            RegistryWriter.WriteToRegistry(Microsoft.Win32.Registry.LocalMachine, RegistryConstants.StreamingCoreAppEventKey, RegistryConstants.StreamingCoreAllowLocalSystemProperty, 1, RegistryValueKind.DWord);
            //Set the phys layer mode is set to minifilter
            RegistryWriter.WriteToRegistry(Microsoft.Win32.Registry.LocalMachine, RegistryConstants.StreamingCoreDriverKey, RegistryConstants.StreamingCorePhysicalLayerModeProperty, 1, RegistryValueKind.DWord);
        }


        /// <summary>
        /// Callback that executes Jukebox player Service for update task.
        /// </summary>
        /// <param name="state">State object.</param>
        private void UpdateLauncherCallback(object state)
        {
            try
            {
                Logger.LogInformation(this, "Sending UpdatePlayer message to JallaTia service.");

                //Send the streaming player package path to the Service
                // BrataNo is not allowed to directly execute the msi because Streaming player requires elevated permissions.
                int status = -1;
                using (var winService = new WinService.AAWinService())
                {
                    status = winService.UpdatePlayer(m_downloadPath);
                }

                // Exit codes mean the same as in InstallLauncherCallback. No registry keys are
                // written after an update.
                if (status == 0)
                {
                    Logger.LogInformation(this, "msiexec successfully completed updating.");

                    AlertLauncherUpdated(false);
                }
                else if (status == 3010)
                {
                    Logger.LogInformation(this, "msiexec successfully completed updating, but restart is required.");

                    AlertLauncherUpdated(true);
                }
                else
                {
                    Logger.LogError(this, "msiexec failed to complete updating. Error code is: " + status);
                    AlertLauncherInstallationError();
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(this, "Exception caught while running msiexec to update Jukebox player.", ex);
                AlertLauncherInstallationError();
            }
        }


        /// <summary>
        /// Gets the version number of currently installed Jukebox player.
        /// </summary>
        /// <returns>Returns string type representing jukebox player version number if player is installed, null otherwise.</returns>
        private string GetCurrentVersionNumber()
        {
            return GetJukeboxPlayerVersion();
        }


        /// <summary>
        /// Gets the version number of installed Jukebox player from system registry.
        /// </summary>
        /// <returns>String type representing Jukebox player version number if the player is installed, null otherwise.</returns>
        private string GetJukeboxPlayerVersion()
        {
            Logger.LogInformation(this, "Updating, getting Jukebox player's version.");

            //Get the registry for the first product code. If present then read the version info from it.
            string subKeyName = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Installer\\UserData\\S-1-5-18\\Products\\C7BF6F322E1CB194191A40145D91B17C\\InstallProperties";
            string attributeName = "DisplayVersion";
            // Reads DisplayVersion from the per-machine installer data under the LocalSystem SID
            // (S-1-5-18).
            string version = GetValueFromSubKey(Registry.LocalMachine, subKeyName, attributeName);

            // If registry still does not exist then check for the second product code.
            if (version == null)
            {
                subKeyName = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Installer\\UserData\\S-1-5-18\\Products\\C7BF6F322E1CB194191A40145D91B18C\\InstallProperties";
                version = GetValueFromSubKey(Registry.LocalMachine, subKeyName, attributeName);
            }

            Logger.LogInformation(this, "Value read for Jukebox player's version: " + version);

            return version;
        }


        /// <summary>
        /// Checks if Jukebox player is installed to the system.
        /// </summary>
        /// <returns>True if Jukebox player is installed, false otherwise.</returns>
        private bool IsJukeboxPlayerInstalled()
        {
            Logger.LogInformation(this, "Checking if Jukebox player is installed.");

            //Get the version info from the registry of the first product code. If present then return true.
            string subKeyName = "Installer\\Products\\C7BF6F322E1CB194191A40145D91B17C";
            string attributeName = "Version";
            // Uses a different registry location and value name from GetJukeboxPlayerVersion. Only
            // whether the value exists matters here, not what it holds.
            string version = GetValueFromSubKey(Registry.ClassesRoot, subKeyName, attributeName);

            // If registry still does not exist then check for the second product code.
            if (version == null)
            {
                subKeyName = "Installer\\Products\\C7BF6F322E1CB194191A40145D91B18C";
                version = GetValueFromSubKey(Registry.ClassesRoot, subKeyName, attributeName);
            }

            bool result = version != null;

            Logger.LogInformation(this, "Jukebox player install status : " + result);

            return result;
        }


        /// <summary>
        /// Gets the value of registry key located under subkey with defined name.
        /// </summary>
        /// <param name="root">Root in which subKey is located.</param>
        /// <param name="subKeyName">Name of the subKey in which registry key is located.</param>
        /// <param name="attributeName">The name of registry key to retrieve the value of.</param>
        /// <returns>String type value representing registry key value.</returns>
        private string GetValueFromSubKey(RegistryKey root, string subKeyName, string attributeName)
        {
            // registry key value to be returned
            string result = null;

            // OpenSubKey returns null for a missing key, so a missing key gives null rather than
            // an exception. The using statement closes the handle.
            using (RegistryKey key = root.OpenSubKey(subKeyName))
            {
                if (key != null)
                {
                    Logger.LogVerbose(this, "Reading the key: " + key.Name);

                    var value = key.GetValue(attributeName);

                    // A key that exists without the value also gives null, the same as a missing
                    // key.
                    if (value != null)
                    {
                        result = value.ToString();
                    }
                    Logger.LogVerbose(this, "Value read: " + result);
                }
                else
                {
                    Logger.LogVerbose(this, "Key " + subKeyName + "\\" + attributeName + " is null...");
                }
            }

            return result;
        }


        /// <summary>
        /// Compares version number of launcher that was previously installed with version of launcher that is required by the database.
        /// </summary>
        /// <param name="minimumVersion">The minimum launcher version that is required by the database.</param>
        /// <param name="currentVersion">The version number of launcher that was installed on users machine.</param>
        /// <returns>True if minimum launcher version that is required by the database is newer then the version of previously installed launcher, false otherwise.</returns>
        private bool IsNewerVersion(string[] minimumVersion, string[] currentVersion)
        {
            // lower of the two values of version numbers' tokens
            int minTokens = (minimumVersion.Length < currentVersion.Length) ? minimumVersion.Length : currentVersion.Length;

            // Tokens compare as integers, so 9.10 is newer than 9.9. An empty or non-numeric token
            // makes Convert.ToInt32 throw FormatException.
            for (int i = 0; i < minTokens; i++)
            {
                int currentToken = Convert.ToInt32(minimumVersion[i]);
                int prevToken = Convert.ToInt32(currentVersion[i]);

                if (currentToken > prevToken)
                {
                    return true;
                }
                else if (currentToken < prevToken)
                {
                    return false;
                }// else -> tokens are the same, so next cycle has to be executed
            }

            // if we got here it means that versions are the same so far...
            if (minimumVersion.Length > currentVersion.Length)
            {
                // If the shared prefix is equal, extra minimum tokens count as newer. Minimum
                // 9.1.2 against current 9.1 is true, and so is 9.1.0 against 9.1, because trailing
                // zeros are not ignored. Minimum 9.1 against 9.1.0 is false, and so are equal
                // versions.
                return true;
            }

            return false;
        }


        /// <summary>
        /// Determines specific download path depending on OS architecture.
        /// (This method is here just to not duplicate if condition for Jukebox Install/Update, since actual os detection is done in DL request)
        /// </summary>
        /// <param name="versioningData">Versioning data that holds the download links for both architectures.</param>
        /// <returns>Download path for specific os architecture.</returns>
        private string GetOsSpecificDownloadPath(JsonUpgradeAppData versioningData)
        {
            // The x86 link is the default. Any 64-bit OS gets Link64, even when this process runs
            // as 32-bit.
            string downloadPath = versioningData.Links.Link86;

            if (Environment.Is64BitOperatingSystem)
            {
                downloadPath = versioningData.Links.Link64;
            }

            return downloadPath;
        }


        /// <summary>
        /// Deserializes the content of Http response into versioning data object.
        /// </summary>
        /// <param name="responseData">Response content.</param>
        /// <returns>Json response object.</returns>
        private static JsonUpgradeResponse DeserializeUpgradeRequest(string responseData)
        {
            using (MemoryStream stream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(responseData)))
            {
                var upgradeResponse = ((JsonUpgradeResponse)new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(JsonUpgradeResponse)).ReadObject(stream));
                return upgradeResponse;
            }
        }


        /// <summary>
        /// Notifies service consumers that Jukebox player installation or update has successfully completed.
        /// </summary>
        /// <param name="toExecuteUpdate">Flag that indicates if an update should be executed after the check.</param>
        /// <param name="versioningData">Versioning data passed along to the consumers.</param>
        /// <param name="toRestart">Flag that indicates if a restart is required.</param>
        protected void AlertLauncherInstalled(bool toExecuteUpdate, JsonUpgradeAppData versioningData, bool toRestart)
        {
            // Raised synchronously on the calling thread, which on the callback paths is a
            // thread-pool thread. With no subscriber, the notification is dropped.
            if (LauncherInstalled != null)
            {
                LauncherInstalledEventArgs args = new LauncherInstalledEventArgs();
                args.ToExecuteUpdate = toExecuteUpdate;
                args.VersioningData = versioningData;
                args.ToRestart = toRestart;

                LauncherInstalled(this, args);
            }
        }


        /// <summary>
        /// Notifies service consumers that Jukebox player installation progress has changed.
        /// </summary>
        /// <param name="state">The step Jukebox player installation is in.</param>
        protected void AlertLauncherInstallationProgressChange(string state)
        {
            if (LauncherInstallationProgressChange != null)
            {
                LauncherInstallationProgressChangeEventArgs args = new LauncherInstallationProgressChangeEventArgs();
                args.InstallationState = state;

                LauncherInstallationProgressChange(this, args);
            }
        }


        /// <summary>
        /// Notifies service consumers that Jukebox player installation has encountered an error.
        /// </summary>
        protected void AlertLauncherInstallationError()
        {
            if (LauncherInstallationError != null)
            {
                LauncherInstallationError(this, EventArgs.Empty);
            }
        }


        /// <summary>
        /// Notifies service consumers that Jukebox player installation or update has started.
        /// </summary>
        protected void AlertLauncherInstallingOrUpdating()
        {
            if (LauncherInstallingOrUpdating != null)
            {
                LauncherInstallingOrUpdating(this, EventArgs.Empty);
            }
        }


        /// <summary>
        /// Notifies service consumers that Jukebox player update has successfully completed.
        /// </summary>
        /// <param name="toRestart">Flag that indicates if a restart is required.</param>
        protected void AlertLauncherUpdated(bool toRestart)
        {
            if (LauncherUpdated != null)
            {
                LauncherUpdatedEventArgs args = new LauncherUpdatedEventArgs();
                args.ToRestart = toRestart;
                LauncherUpdated(this, args);
            }
        }
    }
}
