/*
 * Installs, updates and launches the Remote Desktop client on Windows and reports the outcome of
 * its background work through parameterless EventHandler events. Installed versions come from
 * Windows Installer registry data in two places: a machine-wide branch (GetRemoteDesktopVersion,
 * turned into a status by CheckRemoteDesktopStatus) and the current user's SID branch
 * (GetRemoteDesktopUserVersion). Each is compared with JsonUpgradeAppData.MinimumVersion using
 * System.Version. InstallOrUpdateLauncher combines both checks, downloads the installer to the
 * temp folder and asks AAWinService to install it per machine or per user. The install and launch
 * methods return at once and raise their events later from a thread-pool thread.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Net.Http;
using System.IO;
using BrataNo.Core.Configuration;
using BrataNo.Core.WinService;
using System.Diagnostics;
using BrataNo.Core.Common.Wrapper.DataRequest;
using BrataNo.Core.Logger;
using Microsoft.Win32;
using System.Management;
using System.Security.Principal;
using Services;

namespace BrataNo.Core.Services
{
    /// <summary>
    /// Filled only by GetRemoteDesktopUserVersion; callers treat an empty Version as no per-user
    /// install.
    /// </summary>
    internal class RemoteDesktopProductData
    {
        public string Version { get; set; }

        public string UninstallString { get; set; }
    }

    public class RemoteDesktopService : IRemoteDesktopService
    {
        /// <summary>
        /// Used when the download URL ends in '/', which leaves no file name after the last slash.
        /// </summary>
        private const String DefaultInstallationFileName = "RemoteDesktop.msi";

        /// <summary>
        /// Each event is raised with EventArgs.Empty, so subscribers learn only which stage was
        /// reached; the installation and upgrading progress events can fire several times in one
        /// run.
        /// </summary>
        public event EventHandler RemoteDesktopInstallingOrUpdating;
        public event EventHandler RemoteDesktopInstallationSuccess;
        public event EventHandler RemoteDesktopInstallationError;
        public event EventHandler RemoteDesktopInstallationNeedsRestart;
        public event EventHandler RemoteDesktopInstallationProgress;
        public event EventHandler RemoteDesktopUpgradingProgress;
        public event EventHandler RemoteDesktopLaunchSuccess;
        public event EventHandler RemoteDesktopLaunchError;
        public event EventHandler RemoteDesktopLaunchProgress;
        public event EventHandler RemoteDesktopRdpFileDownloaded;

        public RemoteDesktopService(ConfigurationBuilder configuration, ILogger logger)
        {
            Configuration = configuration;
            Logger = logger;
        }

        /// <summary>
        /// Runs the whole check-download-install sequence on a thread-pool task and returns before
        /// it finishes. Each path ends by raising InstallationSuccess, InstallationNeedsRestart or
        /// InstallationError, after zero or more progress events. Any exception, including one from
        /// a null or malformed version string passed to the Version constructor, is caught below
        /// and reported as InstallationError.
        /// </summary>
        public void InstallOrUpdateLauncher(JsonUpgradeAppData remoteDesktopData)
        {
            Task.Run(async () =>
            {
                try
                {
                    if (remoteDesktopData == null)
                    {
                        Logger.LogError(this, "Versioning data for Remote Desktop client is corrupted.");
                        AlertSimpleEvent(RemoteDesktopInstallationError);
                        return;
                    }

                    // True only when a per-user install exists and is older than the minimum; for
                    // example, user "1.1" against minimum "1.2" gives true.
                    bool needsUserVersionUpdate = false;

                    string sid = GetSID();

                    Logger.LogInformation(this, $"SID: {sid}");

                    var RDUserVersion = GetRemoteDesktopUserVersion(sid);

                    if (!String.IsNullOrEmpty(RDUserVersion.Version))
                    {
                        Version userVersion = new Version(RDUserVersion.Version);

                        var minimalVersion = new Version(remoteDesktopData.MinimumVersion);

                        needsUserVersionUpdate = userVersion < minimalVersion;
                    }

                    Logger.LogInformation(this, "Started installing or updating Remote Desktop client.");

                    // Machine-wide state; UpToDate ends the run at once, even when a per-user
                    // install is older than the minimum.
                    RemoteDesktopInstallationStatus installationStatus = CheckRemoteDesktopStatus(remoteDesktopData);

                    if (installationStatus == RemoteDesktopInstallationStatus.UpToDate)
                    {
                        Logger.LogInformation(this, "Remote Desktop installation per machine is present and is up to date. No action needs to be taken.");
                        AlertSimpleEvent(RemoteDesktopInstallationSuccess);
                        return;
                    }

                    // only do this check if there is a user client installed
                    if (RDUserVersion.Version != String.Empty)
                    {
                        // A per-user install that meets the minimum ends the run as success, even
                        // when the machine-wide install is missing or outdated.
                        if (!needsUserVersionUpdate)
                        {
                            Logger.LogInformation(this, "Remote Desktop installation per user is present and is up to date. No action needs to be taken.");
                            AlertSimpleEvent(RemoteDesktopInstallationSuccess);
                            return;
                        }
                    }
                    else
                    {
                        // Reached only with no per-user version, where needsUserVersionUpdate is
                        // false, so the machine status alone decides: NeedsUpdate raises
                        // UpgradingProgress and NotInstalled raises InstallingOrUpdating.
                        Logger.LogInformation(this, $"Starting installing or updating procedure. Installation status is: {Enum.GetName(typeof(RemoteDesktopInstallationStatus), installationStatus)}");
                        AlertSimpleEvent(installationStatus == RemoteDesktopInstallationStatus.NeedsUpdate || needsUserVersionUpdate ? RemoteDesktopUpgradingProgress : RemoteDesktopInstallingOrUpdating);
                    }

                    // First of three progress signals (before download, after download, after
                    // install); each picks UpgradingProgress when either install is outdated and
                    // InstallationProgress otherwise.
                    AlertSimpleEvent(installationStatus == RemoteDesktopInstallationStatus.NeedsUpdate || needsUserVersionUpdate ? RemoteDesktopUpgradingProgress : RemoteDesktopInstallationProgress);

                    // Null means no link for this OS bitness, or no file present after the
                    // download; network errors throw into the catch below.
                    String installationFilePath = await DownloadInstallationFile(remoteDesktopData);

                    if (String.IsNullOrEmpty(installationFilePath))
                    {
                        Logger.LogError(this, "Failed to download installation file.");
                        AlertSimpleEvent(RemoteDesktopInstallationError);
                        return;
                    }

                    AlertSimpleEvent(installationStatus == RemoteDesktopInstallationStatus.NeedsUpdate || needsUserVersionUpdate ? RemoteDesktopUpgradingProgress : RemoteDesktopInstallationProgress);
                    
                    // Read after the install: 0 is success, any positive value is reported as
                    // needing a restart, and a negative value as failure.
                    int installationExitCode = -1;

                    Logger.LogInformation(this, "Starting installation of Remote Desktop client.");

                    using (AAWinService client = new AAWinService())
                    {
                        // An outdated machine-wide install takes priority and is upgraded per
                        // machine; NotInstalled falls through to a per-user install.
                        if (installationStatus == RemoteDesktopInstallationStatus.NeedsUpdate)
                        {
                            Logger.LogInformation(this, $"Install Remote Desktop per Machine");
                            installationExitCode = client.InstallRemoteDesktop(installationFilePath);
                        }
                        else
                        {
                            // check if a usermach already there
                            if (RDUserVersion.Version != String.Empty)
                            {
                                // With a present per-user version, execution reaches here only
                                // when that version was older than the minimum, because one that
                                // met it already returned above.
                                Version userMachVer = new Version(RDUserVersion.Version);

                                var minimalVersion = new Version(remoteDesktopData.MinimumVersion);

                                if (userMachVer < minimalVersion)
                                {
                                    Logger.LogInformation(this, $"Install Remote Desktop per User");
                                    installationExitCode = client.InstallRemoteDesktopPerUser(installationFilePath);
                                }
                                else
                                {
                                    Logger.LogInformation(this, "Remote Desktop installation is present and is up to date. No action needs to be taken.");
                                    AlertSimpleEvent(RemoteDesktopInstallationSuccess);
                                    return;
                                }
                            }
                            else
                            {
                                Logger.LogInformation(this, $"Install Remote Desktop per User");
                                // No per-user install and no machine-wide install at this point,
                                // so the new client goes in per user.
                                installationExitCode = client.InstallRemoteDesktopPerUser(installationFilePath);
                            }
                           
                        }
                    }

                    Logger.LogInformation(this, $"Remote Desktop installation completed. Status is: {installationExitCode}");

                    AlertSimpleEvent(installationStatus == RemoteDesktopInstallationStatus.NeedsUpdate || needsUserVersionUpdate ? RemoteDesktopUpgradingProgress : RemoteDesktopInstallationProgress);

                    if (installationExitCode == 0)
                    {
                        Logger.LogInformation(this, "Remote Desktop installation was successful.");
                        AlertSimpleEvent(RemoteDesktopInstallationSuccess);
                        return;
                    }

                    if (installationExitCode > 0)
                    {
                        Logger.LogWarning(this, "In order to complete the installation of Remote Desktop computer needs to be restarted.");
                        AlertSimpleEvent(RemoteDesktopInstallationNeedsRestart);
                        return;
                    }

                    Logger.LogError(this, "Remote Desktop installation failed.");
                    AlertSimpleEvent(RemoteDesktopInstallationError);

                }
                catch (Exception ex)
                {
                    Logger.LogException(this, "Exception caught while installing Remote Desktop.", ex);
                    AlertSimpleEvent(RemoteDesktopInstallationError);
                }
            });
        }

        /// <summary>
        /// True when the machine-wide version is non-empty or the per-user version is anything
        /// other than the empty string; both registry lookups run on every call.
        /// </summary>
        public bool IsLauncherInstalled()
        {
            string version = GetRemoteDesktopVersion();

            string sid = GetSID();

            var productData = GetRemoteDesktopUserVersion(sid);

            if (String.IsNullOrEmpty(version) && productData.Version == string.Empty)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// True when the machine-wide install meets the minimum or the per-user one does;
        /// needsUserVerUpdate is set true when the per-user version is at least the minimum. For
        /// example, with no machine install, user "10.2.3" and minimum "10.2.1", the result is
        /// true. Unlike InstallOrUpdateLauncher, version-parsing exceptions reach the caller.
        /// </summary>
        public bool IsUpToDate(JsonUpgradeAppData versioningData)
        {
            RemoteDesktopInstallationStatus installationStatus = CheckRemoteDesktopStatus(versioningData);

            bool needsUserVerUpdate = false;

            string sid = GetSID();

            var productData = GetRemoteDesktopUserVersion(sid);

            if (!String.IsNullOrEmpty(productData.Version))
            {
                var userVersion = new Version(productData.Version);

                var minimalVersion = new Version(versioningData.MinimumVersion);

                needsUserVerUpdate = userVersion >= minimalVersion;
            }

            return installationStatus == RemoteDesktopInstallationStatus.UpToDate || needsUserVerUpdate;
        }

        /// <summary>
        /// Returns at once. On a thread-pool thread it checks whether the current user already has
        /// a feed stored for this tenant, then either subscribes to FeedUrl or just opens the
        /// client. It raises LaunchSuccess, or LaunchError on any exception, including a null
        /// request.
        /// </summary>
        public void LaunchRemoteDesktopResource(JsonRemoteDesktopRdpLaunchRequest request)
        {
            Task.Run(() =>
            {
                this.Logger.LogInformation(this, "Executing Windows Remote Desktop launch request...");

                // Stays empty when the feed key or its FeedId value is absent, which sends any
                // non-empty TenantId to the subscribe path below.
                string feedId = "";

                try
                {
                    using RegistryKey keyNavigator = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, System.Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32);

                    using RegistryKey userHive = keyNavigator.OpenSubKey(@"Software\Microsoft\RdClientRadc\" + request.RequestBody.Parameters.FeedUrl + "\\" + request.RequestBody.Parameters.UserId + "\\Feeds\\" + request.RequestBody.Parameters.TenantId);

                    // The key path is built from FeedUrl, UserId and TenantId in the 64- or 32-bit
                    // view chosen by OS bitness; OpenSubKey yields null when any part is missing.
                    if (userHive != null && userHive.GetValue("FeedId") != null)
                    {
                        feedId = userHive.GetValue("FeedId").ToString();
                    }

                    // A stored FeedId equal to TenantId skips subscription and starts the bare
                    // ms-rd: URI; any other value, including none, starts ms-rd:subscribe with
                    // FeedUrl appended unencoded.
                    if (feedId != request.RequestBody.Parameters.TenantId)
                    {
                        Process.Start("ms-rd:subscribe?url=" + request.RequestBody.Parameters.FeedUrl);

                        this.Logger.LogInformation(this, "Successfully Configured and Executed Remote Desktop launch request.");

                        AlertSimpleEvent(RemoteDesktopLaunchSuccess);
                    }
                    else
                    {
                        Process.Start("ms-rd:");

                        this.Logger.LogInformation(this, "Executed Remote Desktop launch request.");

                        AlertSimpleEvent(RemoteDesktopLaunchSuccess);
                    }
                }
                catch (Exception ex)
                {
                    this.Logger.LogException(this, "Exception caught while executing Remote Desktop launch request.", ex);

                    AlertSimpleEvent(RemoteDesktopLaunchError);
                }
            });
        }

        /// <summary>
        /// True when an existing machine-wide install is older than the minimum or an existing
        /// per-user one is; a missing machine-wide install (NotInstalled) alone does not count. For
        /// example, machine "1.0", minimum "1.2" and no user install give true.
        /// </summary>
        public bool IsUpdateNeeded(JsonUpgradeAppData remoteDesktopData)
        {
            RemoteDesktopInstallationStatus installationStatus = CheckRemoteDesktopStatus(remoteDesktopData);

            bool needsUserVersionUpdate = false;

            string sid = GetSID();

            var productData = GetRemoteDesktopUserVersion(sid);

            if (!String.IsNullOrEmpty(productData.Version))
            {
                var userVersion = new Version(productData.Version);

                var minimalVersion = new Version(remoteDesktopData.MinimumVersion);

                if (userVersion < minimalVersion)
                {
                    needsUserVersionUpdate = true;
                }
            }

            return installationStatus == RemoteDesktopInstallationStatus.NeedsUpdate || needsUserVersionUpdate;
        }

        /// <summary>
        /// Maps the machine-wide version to a status: missing or empty gives NotInstalled, older
        /// than MinimumVersion gives NeedsUpdate, and anything else gives UpToDate. Version
        /// compares component by component as numbers, so "1.2.3" against "1.2.10" is NeedsUpdate
        /// (3 &lt; 10), where a string comparison would say the opposite. A null or malformed
        /// MinimumVersion throws from the Version constructor, but only when a version is
        /// installed.
        /// </summary>
        private RemoteDesktopInstallationStatus CheckRemoteDesktopStatus(JsonUpgradeAppData remoteDesktopData)
        {
            RemoteDesktopInstallationStatus result = RemoteDesktopInstallationStatus.UpToDate;

            string installedVersion = GetRemoteDesktopVersion();

            if (String.IsNullOrEmpty(installedVersion))
            {
                Logger.LogInformation(this, "Remote Desktop version not found. Remote Desktop is not installed.");
                result = RemoteDesktopInstallationStatus.NotInstalled;
            }
            else
            {
                var installed = new Version(installedVersion);

                var minimalVersion = new Version(remoteDesktopData.MinimumVersion);

                if (installed < minimalVersion)
                {
                    Logger.LogInformation(this, "Current version is less than minimal version. Current version: " + installed.ToString() + " mminimal version: " + minimalVersion.ToString());
                    result = RemoteDesktopInstallationStatus.NeedsUpdate;
                }
                else
                {
                    Logger.LogInformation(this, "Current installation is up to date.");
                }
            }

            return result;
        }

        /// <summary>
        /// Expects exactly one value name under the UpgradeCodes key and treats it as the product
        /// code; zero or several names give null, which CheckRemoteDesktopStatus reports as
        /// NotInstalled. The version is then read from that product's InstallProperties in the
        /// S-1-5-18 UserData branch.
        /// </summary>
        private String GetRemoteDesktopVersion()
        {
            string[] properties = Common.RegistryAccess.RegistryReader.GetAllProperties(@"SOFTWARE\Classes\Installer\UpgradeCodes\15E4D53F33F0C6248B8AE3FCA4BDCFF5");

            if (properties == null || properties.Length != 1)
            {
                return null;
            }

            this.Logger.LogInformation(this, $"Detected Remote Desktop product code is: {properties[0]}");

            string result = Common.RegistryAccess.RegistryReader.ReadFromRegistry(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Products\" + properties[0] + @"\InstallProperties", "DisplayVersion");

            this.Logger.LogInformation(this, $"Found Remote Desktop client version: {result}");

            return result;
        }

        /// <summary>
        /// Two lookups for the given SID. With exactly one product code under the Installer
        /// UpgradeCodes key, it reads DisplayVersion and UninstallString for that product directly.
        /// Otherwise it scans every product under the SID in the 64- or 32-bit local-machine view
        /// and keeps the values from the last one whose DisplayName is exactly "Remote Desktop".
        /// </summary>
        private RemoteDesktopProductData GetRemoteDesktopUserVersion(string SID)
        {
            RemoteDesktopProductData data = new RemoteDesktopProductData();

            String userVersion = string.Empty;

            String uninstallString = string.Empty;

            string[] properties = Common.RegistryAccess.RegistryReader.GetAllProperties(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UpgradeCodes\15E4D53F33F0C6248B8AE3FCA4BDCFF5");

            if (properties != null && properties.Length == 1)
            {
                this.Logger.LogInformation(this, $"Detected Remote Desktop product code is: {properties[0]}");

                userVersion = Common.RegistryAccess.RegistryReader.ReadFromRegistry(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UserData\" + SID + @"\Products\" + properties[0] + @"\InstallProperties", "DisplayVersion");

                uninstallString = Common.RegistryAccess.RegistryReader.ReadFromRegistry(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UserData\" + SID + @"\Products\" + properties[0] + @"\InstallProperties", "UninstallString");
            }
            else
            {
                using RegistryKey keyNavigator = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32);

                using RegistryKey subProducts = keyNavigator.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UserData\" + SID + @"\Products");

                string[] subKeys = subProducts?.GetSubKeyNames();

                // A SID with no Products key skips the scan and leaves both strings empty.
                if (subProducts != null)
                {
                    foreach (string subKeyName in subKeys)
                    {
                        using RegistryKey product = subProducts.OpenSubKey(subKeyName);
                        using RegistryKey key = product?.OpenSubKey("InstallProperties");

                        if (key != null)
                        {
                            if (key.GetValue("DisplayName")?.ToString() == "Remote Desktop")
                            {
                                // A matching product without a DisplayVersion value leaves
                                // userVersion null rather than empty.
                                userVersion = key.GetValue("DisplayVersion")?.ToString();

                                uninstallString = key.GetValue("UninstallString")?.ToString();
                            }
                        }
                    }
                }
            }

            if (string.IsNullOrEmpty(userVersion))
            {
                this.Logger.LogInformation(this, $"Remote Desktop User Client Not Found.");
            }
            else
            {
                this.Logger.LogInformation(this, $"Found Remote Desktop User client version: {userVersion}");
            }

            data.Version = userVersion;
            data.UninstallString = uninstallString;
            return data;
        }
        
        /// <summary>
        /// Returns the current Windows identity's user SID string, or an empty string after logging
        /// the exception message if that lookup throws.
        /// </summary>
        private String GetSID()
        {
            string sid = string.Empty;
            try
            {
                sid = WindowsIdentity.GetCurrent().User.Value;
            }
            catch (Exception ex)
            {
                sid = "";
                this.Logger.LogInformation(this, ex.Message);
            }

            return sid;
        }

        /// <summary>
        /// Picks Link64 on a 64-bit OS and Link86 otherwise, whatever the process bitness, and
        /// returns null when that link is null or empty.
        /// </summary>
        private async Task<String> DownloadInstallationFile(JsonUpgradeAppData remoteDesktopData)
        {
            this.Logger.LogInformation(this, "Downloading Remote Desktop installation file...");

            string installationFileUrl = null;

            if (System.Environment.Is64BitOperatingSystem)
            {
                installationFileUrl = remoteDesktopData.Links.Link64;
            }
            else
            {
                installationFileUrl = remoteDesktopData.Links.Link86;
            }

            if(String.IsNullOrEmpty(installationFileUrl))
            {
                return null;
            }

            this.Logger.LogInformation(this, "Installation for Remote Desktop client can be downloaded from: " + installationFileUrl);

            // The name is the text after the last '/': "a/b/setup.msi" gives "setup.msi"; a
            // trailing '/' gives an empty name and the default below. With no '/' at all,
            // LastIndexOf returns -1, so the whole string is used.
            String installationFileName = installationFileUrl.Substring(installationFileUrl.LastIndexOf('/') + 1);

            if (String.IsNullOrEmpty(installationFileName))
            {
                installationFileName = DefaultInstallationFileName;
            }

            String installationFilePath = Path.Combine(Path.GetTempPath(), installationFileName);

            this.Logger.LogInformation(this, "Installation file will be downloaded to: " + installationFilePath);

            // Remove the previous installer if exists
            if (System.IO.File.Exists(installationFilePath))
            {
                // Deleting first keeps a stale file of the same name from passing the existence
                // check after the download.
                this.Logger.LogInformation(this, "File at the target path already exists. Remove it.");
                System.IO.File.Delete(installationFilePath);
            }

            // Dowload installation file
            using (Utilities.Http.HttpClientWithProgress client = new Utilities.Http.HttpClientWithProgress())
            {
                this.Logger.LogInformation(this, "Downloading file...");

                await client.StartDownload(installationFileUrl, installationFilePath);

                this.Logger.LogInformation(this, "Downloaded file.");
            }

            // A missing file after the download returns null, which the caller treats as a
            // download failure.
            if (!System.IO.File.Exists(installationFilePath))
            {
                this.Logger.LogError(this, "File is not downloaded correctly.");
                return null;
            }

            this.Logger.LogInformation(this, "Downloaded Remote Desktop installation file");

            return installationFilePath;
        }

        /// <summary>
        /// Invokes the handler synchronously on the calling thread, which in the install and launch
        /// tasks is a thread-pool thread. The delegate arrives as a parameter, so the null check
        /// and the call see the same subscriber list. An exception thrown by a subscriber
        /// propagates to the caller.
        /// </summary>
        protected void AlertSimpleEvent(EventHandler eventHandler)
        {
            if (eventHandler != null)
            {
                eventHandler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Requires exactly one value name under the Components key and returns the data stored
        /// under that name, or null when there are zero or several.
        /// </summary>
        private String DetectRemoteDesktopClientLocation()
        {
            string[] properties = Common.RegistryAccess.RegistryReader.GetAllProperties(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Components\D4A811AD2052B6847B6CA06E30A57F12");

            if (properties == null || properties.Length != 1)
            {
                return null;
            }

            String result = Common.RegistryAccess.RegistryReader.ReadFromRegistry(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Components\D4A811AD2052B6847B6CA06E30A57F12", properties[0]);

            return result;
        }

        protected ConfigurationBuilder Configuration
        {
            get;
            private set;
        }
        protected ILogger Logger
        {
            get;
            private set;
        }
    }
}
