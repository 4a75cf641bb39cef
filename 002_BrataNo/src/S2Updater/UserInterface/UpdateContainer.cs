/*
 * Runs the updater as a WPF application. OnStartup exits early when the registry flag disables
 * updates or the main process is visible; otherwise it shows the update window and starts a
 * BackgroundWorker that asks WebStream for an update and, if one is found, downloads it. When
 * WebStream reports the download complete, the same worker is rewired so that it unpacks the
 * package through PackageManager. Its completion handler then stops the main process and installs
 * the package. If the package holds an .msi, that file is installed and the external updater is
 * launched; otherwise the installation is overwritten and the main application is restarted.
 * Progress and errors flow through UpdateController, which is the window's DataContext, and
 * DisposeApplication releases everything and shuts down on the UI thread.
 */
using Microsoft.Win32;
using BrataNo.Core.Configuration;
using BrataNo.Core.Configuration.Language;
using BrataNo.Core.Logger;
using BrataNo.Core.WinService;
using BrataNo.Core.Services.DataTransferService.Package;
using S2Updater.Managers;
using S2Updater.Web;
using System;
using System.ComponentModel;
using ConfigurationManager = System.Configuration.ConfigurationManager;
using System.IO;
using System.Linq;
using System.Windows;

namespace S2Updater.UserInterface
{
    /// <summary>
    /// Inherits Application so that Dispatcher and OnStartup tie the background stages to the UI
    /// thread.
    /// </summary>
    public class UpdateContainer : Application
    {
        /// <summary>
        /// Each of these is created lazily: m_controller in DisplayUpdateScreen, m_webStream in
        /// VerifyAndStartDownload, m_packageManager in UnpackUpdatePackage and m_processManager in
        /// OnStartup. Any of them can therefore still be null when DisposeApplication runs.
        /// </summary>
        private UpdateController m_controller;
        private WebStream m_webStream;
        private PackageManager m_packageManager;
        private ProcessManager m_processManager;
        private UpdateScreen m_screen;
        private ILogger m_logger;
        private LanguageData m_languageData;
        private ConfigurationBuilder m_configuration;

        /// <summary>
        /// Compared by string equality against the registry text. Because GetRegistryProperty
        /// returns value.ToString(), both a string "1" and a numeric value of 1 match.
        /// </summary>
        private string UpdateDisabled
        {
            get
            {
                return "1";
            }
        }
        /// <summary>
        /// Value names read by GetRegistryProperty from the single key it opens under
        /// HKEY_LOCAL_MACHINE.
        /// </summary>
        private static string InstallDirProperty = "InstallDir";
        private static string DisableUpdateChecksProperty = "DisableUpdateChecks";
        private static string ExternalUpdaterVersionProperty = "ExternalUpdaterVersion";
        private static string ExternalUpdaterInstallDirProperty = "ExternalUpdaterInstallDir";
        private static string ExternalUpdaterProcessExe = "JallaTiaExternalUpdater.exe";

        /// <summary>
        /// App settings are read when the instance is constructed. Path.Combine throws on a null
        /// argument, so a missing TEMP_LOCATION setting fails construction.
        /// </summary>
        private readonly string S2AppManagerProcess = ConfigurationManager.AppSettings["S2_PROCESS"];
        private readonly string S2AppManagerProcessExec = ConfigurationManager.AppSettings["S2_PROCESS_EXEC"];
        private readonly string TemporaryUpdateFolder = Path.Combine(Path.GetTempPath(), ConfigurationManager.AppSettings["TEMP_LOCATION"]);
        /// <summary>
        /// The same temp-folder path serves as the download target in VerifyAndStartDownload and
        /// the unpack source in UnpackUpdatePackage.
        /// </summary>
        private readonly string S2DownloadPackage = "S2UpdatePackage.zip";
        /// <summary>
        /// One worker serves both phases: its handlers are swapped from download to install in
        /// OnUpdateDownloadComplete.
        /// </summary>
        private readonly BackgroundWorker m_worker = new BackgroundWorker();

        /// <summary>
        /// Only stores dependencies; all work starts in OnStartup.
        /// </summary>
        public UpdateContainer(ConfigurationBuilder configuration,
                               LanguageData languageData, 
                               ILogger logger)
        {
            m_logger = logger;
            m_languageData = languageData;
            m_configuration = configuration;
        }

        #region Overrides
        /// <summary>
        /// The order matters here: the process manager must exist before the visibility check, and
        /// the controller must exist (via DisplayUpdateScreen) before the worker runs, because
        /// VerifyAndStartDownload uses it immediately.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // Initialize base for execution
            m_processManager = new ProcessManager(m_languageData, m_logger);

            //Check for UpdateDisabled registry value. Exit with Shutdown if set to 1. Otherwise proceed.
            string value = GetRegistryProperty(DisableUpdateChecksProperty);
            // A null or empty value means the flag is absent, and the update proceeds.
            if (!string.IsNullOrEmpty(value) && value.Equals(UpdateDisabled))
            {
                m_logger.LogInformation(this, "LANNEVAN Update disabled externally, skipping upgrade.");
                // The controller does not exist yet, so DisposeApplication skips it through its
                // null check.
                DisposeApplication();
                return;
            }

            // Verify whether the JallaTia process is running. Exit if so.
            if (m_processManager.CheckProcessVisible(S2AppManagerProcess))
            {
                m_logger.LogInformation(this, "LANNEVAN JallaTia process running, skipping upgrade.");
                DisposeApplication();
                return;
            }

            // Start user interface
            DisplayUpdateScreen();

            m_worker.DoWork += new DoWorkEventHandler(OnDownloadWorkerDoWork);
            m_worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(OnDownloadWorkerCompleted);
            m_worker.WorkerSupportsCancellation = true;

            // Start background worker
            m_worker.RunWorkerAsync();
        }

        #endregion Overrides

        /// <summary>
        /// Called from the worker's DoWork. Because it is async void, DoWork returns at the first
        /// await that does not complete synchronously, and the rest continues on whatever thread
        /// resumes it. The download then finishes through the UpdateDownloadComplete event, not
        /// through this method.
        /// </summary>
        private async void VerifyAndStartDownload()
        {
            m_controller.ChangeUpdateStage(m_languageData.CheckingForUpdates);

            string downloadTargetPath = Path.Combine(Path.GetTempPath(), S2DownloadPackage);
            // The events are wired before CheckForUpdates so that errors raised during the check
            // already reach the controller.
            m_webStream = new WebStream(m_configuration, downloadTargetPath, m_logger, m_languageData);

            m_webStream.UpdateDownloadComplete += OnUpdateDownloadComplete;
            m_webStream.UpdateDownloadProgressChanged += OnUpdateDownloadProgressChanged;
            m_webStream.UpdateDownloadProgressErrorChanged += OnUpdateDownloadProgressErrorChanged;

            if (await m_webStream.CheckForUpdates())
            {
                m_logger.LogInformation(this, "Upgrade package found. Checking external updater versions.");

                m_controller.ChangeUpdateStage(m_languageData.UpdaterCheckingCompatibility);
                string extUpdaterVersion = GetRegistryProperty(ExternalUpdaterVersionProperty);
                m_logger.LogInformation(this, "Current upgrade app version is: " + extUpdaterVersion);
                // Compared with the installed external updater version; ApplyOldUpdatePackage
                // later sends it to the service as well.
                string serverExtUpdaterVersion = m_webStream.Version;
                m_logger.LogInformation(this, "Latest upgrade app version found: " + serverExtUpdaterVersion);

                // With no installed version recorded, nothing is uninstalled and the flow falls
                // through to the download.
                if (string.IsNullOrEmpty(extUpdaterVersion))
                {
                    m_logger.LogInformation(this, "Upgrade app is not installed. Download latest version.");
                    // Don't do anything.
                }
                else
                {
                    // A version that is not two to four numeric parts, or none from the server,
                    // cannot be compared, so the previous version is replaced as if older.
                    Version installedVersion;
                    Version serverVersion;

                    // Installed version is newever or equal
                    if (Version.TryParse(extUpdaterVersion, out installedVersion) && Version.TryParse(serverExtUpdaterVersion, out serverVersion) && installedVersion >= serverVersion)
                    {
                        m_logger.LogInformation(this, "Current uprgrade app version is newer. Start its GUI.");
                        StartExternalUpdater();
                        return;
                    }
                    else
                    {
                        try
                        {
                            // Old version is installed. Proceed with uninstallation.
                            m_logger.LogInformation(this, "Newer version exist. Uninstall previous.");
                            // The service wrapper is disposed by the using block even if the
                            // uninstall throws.
                            using (AAWinService winServIntf = new AAWinService())
                            {
                                winServIntf.UninstallUpgradeApp();
                            }
                            m_logger.LogInformation(this, "Uninstalled previous version of upgrade app. Download newer version.");
                        }
                        catch (System.Exception ex)
                        {
                            m_logger.LogException(this, "Exception caught while uninstalling previous version of upgrade app.", ex);
                            // Returning here skips the download, and the window stays in the error
                            // state.
                            m_controller.SetErrorStage(m_languageData.InvalidUpdateProcedure);
                            return;
                        }
                    }
                }

                m_controller.ChangeUpdateStage(m_languageData.DownloadingLatestVersion);

                // Start download
                await m_webStream.DownloadUpdate();
            }
            else
            {
                // No update, or the check failed: cancellation is requested only if the worker is
                // still busy.
                DisposeWorker();
                // When ContinueWithUpdate is true the window stays open, for instance to show an
                // error set by the progress-error handler.
                if (!m_webStream.ContinueWithUpdate)
                {
                    InvokeInGuiThread(() => DisposeApplication());
                }
            }
        }

        /// <summary>
        /// Reached either when the installed external updater is at least as new as the server
        /// version, or after its .msi has been installed. In both cases the executable is started
        /// from the directory recorded in the registry.
        /// </summary>
        private void StartExternalUpdater()
        {
            m_controller.ChangeUpdateStage(m_languageData.UpdaterStartingUpdate);
            string extUpdaterPath = GetRegistryProperty(ExternalUpdaterInstallDirProperty);
            int extUpdaterResult = m_processManager.StartProcess(ExternalUpdaterProcessExe, extUpdaterPath);
            if (extUpdaterResult == StatusCommons.VALID_STATUS)
            {
                // Sucessfully started process
                m_logger.LogInformation(this, "Started process: " + ExternalUpdaterProcessExe);
                // On success the window is hidden and the updater shuts down; on failure it stays
                // open in the error state.
                InvokeInGuiThread(() => HideUpdateScreen());
                DisposeApplication();
            }
            else
            {
                // Failed to start process
                m_logger.LogError(this, "Failed to start process: " + ExternalUpdaterProcessExe);
                m_controller.SetErrorStage(m_languageData.InvalidUpdateProcedure);
            }
        }

        /// <summary>
        /// Runs on the worker thread inside OnInstallerWorkerDoWork. The handlers are attached
        /// before ExtractPackage so that its progress and errors reach the controller, and
        /// PackageApplyCompleted leads to OnUpdateCompleted.
        /// </summary>
        private void UnpackUpdatePackage()
        {
            m_controller.ChangeUpdateStage(m_languageData.UnpackingUpdate);
            // 1. Unpack downloaded update. Verify integrity and export *.msi package for JallaTiaExternalUpdater.

            string downloadSourcePath = Path.Combine(Path.GetTempPath(), S2DownloadPackage);
            // This can be null when the registry value is missing; it is passed on unchecked.
            string currentInstallPath = GetRegistryProperty(InstallDirProperty);
            m_packageManager = new PackageManager(downloadSourcePath, TemporaryUpdateFolder, currentInstallPath, m_logger);

            m_packageManager.PackageApplyProgressChanged += OnUpdateUnpackingProgressChanged;
            m_packageManager.PackageApplyProgressErrorChanged += OnUpdateUnpackingProgressErrorChanged;
            m_packageManager.PackageApplyCompleted += OnUpdateCompleted;

            // 2. Extract the package
            bool outcome = m_packageManager.ExtractPackage();
            
            // On failure the worker is asked to cancel and the error is shown; the package
            // manager reports only a missing package through its error event.
            if (!outcome)
            {
                DisposeWorker();
                m_controller.SetErrorStage(m_languageData.InvalidPackageFileFormat);
            }
        }

        /// <summary>
        /// Runs from the install worker's completion handler. A running main process must stop
        /// successfully before any files are touched; if stopping fails, nothing is applied and the
        /// error stage is shown.
        /// </summary>
        private void InstallUpdatePackage()
        {
            // Wait for handle/process to stop or exit now ...
            if (m_processManager.CheckProcessRunning(S2AppManagerProcess))
            {
                if (m_processManager.StopProcess(S2AppManagerProcess) == StatusCommons.VALID_STATUS)
                {
                    ApplyUpdatePackage();
                }
                else
                {
                    m_logger.LogError(this, "Failed to stop: " + S2AppManagerProcess);
                    m_controller.SetErrorStage(m_languageData.InvalidUpdateProcedure);
                }
            }
            else
            {
                ApplyUpdatePackage();
            }
        }

        /// <summary>
        /// The kind of package is decided by what extraction left in the temp folder, not by any
        /// flag.
        /// </summary>
        private void ApplyUpdatePackage()
        {
            m_logger.LogInformation(this, "Applying update package...");
            // Figure out what package has been unpacked
            var externalUpdaterMsis = Directory.EnumerateFiles(TemporaryUpdateFolder, "*.msi");

            // This is new-style update package
            if (externalUpdaterMsis.Any())
            {
                // When several .msi files exist, only the first one enumerated is installed.
                string externalUpdaterMsi = externalUpdaterMsis.First();
                ApplyMsiUpdatePackage(externalUpdaterMsi);
            }
            else
            {
                // Fallback to old procedure.
                ApplyOldUpdatePackage();
            }
        }


        /// <summary>
        /// Installs the external updater through the service and then hands off to it via
        /// StartExternalUpdater.
        /// </summary>
        public void ApplyMsiUpdatePackage(string externalUpdaterMsi)
        {
            try
            {
                m_controller.ChangeUpdateStage(m_languageData.UpdaterPreparingForUpdate);

                // The -1 is always replaced by the call's result; if the call throws, control
                // jumps to the catch instead.
                int extUpdaterMsiResult = -1;
                using (AAWinService winServIntf = new AAWinService())
                {
                    extUpdaterMsiResult = winServIntf.InstallPlayer(externalUpdaterMsi);
                }

                // Only the results 0 and 3010 count as success; any other result leads to the
                // error stage.
                if(extUpdaterMsiResult == 0 || extUpdaterMsiResult == 3010)
                {
                    m_logger.LogInformation(this, "Installed external updater appliation.");
                    StartExternalUpdater();
                }
                else
                {
                    m_logger.LogError(this, "Failed to start external updater service.");
                    m_controller.SetErrorStage(m_languageData.InvalidUpdateProcedure);
                }
                

            }
            catch (Exception ex)
            {
                m_logger.LogException(this, "Failed to start external updater service.", ex);
                m_controller.SetErrorStage(m_languageData.InvalidUpdateProcedure);
                return;
            }
        }

        /// <summary>
        /// Applies a package with no .msi by overwriting the installation through PackageManager,
        /// then restarts the main executable from the registered install directory.
        /// </summary>
        private void ApplyOldUpdatePackage()
        {
            // 1. Completely overwrite current installation.
            var installStatus = m_packageManager.InstallPackage();

            // We have succeeeded installing the package.
            if (installStatus == StatusCommons.VALID_STATUS)
            {
                m_controller.ChangeUpdateStage(m_languageData.FinalisingUpdate);

                // Blocks the calling thread for one second while the finalising text is shown,
                // before the window is hidden.
                System.Threading.Thread.Sleep(1000);

                InvokeInGuiThread(() => HideUpdateScreen());

                // 3. Restart the main application window
                m_processManager.StartProcess(S2AppManagerProcessExec, GetRegistryProperty(InstallDirProperty));
                // An empty version from the server check skips the service notification; the
                // updater still shuts down afterwards.
                if (!String.IsNullOrEmpty(m_webStream.Version))
                {
                    // Send version update, so AppManager knows that we have updated.
                    m_logger.LogInformation(this, "Sending UpdateVersion message to JallaTia service.");
                    using (AAWinService winServIntf = new AAWinService())
                    {
                        winServIntf.UpdateVersion(m_webStream.Version);
                    }
                }

                // Clean stuff up and dispose.
                DisposeApplication();
            }
            else
            {
                m_logger.LogError(this, "Installing update package failed");
                m_controller.SetErrorStage(m_languageData.InvalidUpdateProcedure);
            }
        }

        #region Event handlers

        /// <summary>
        /// Raised by PackageManager on completion, possibly off the UI thread, so the teardown is
        /// marshalled.
        /// </summary>
        private void OnUpdateCompleted(object sender, EventArgs e)
        {
            // Explicitly clean up the pending requests and indicate if user
            // chose to discontinue.
            InvokeInGuiThread(() => DisposeApplication());
        }

        /// <summary>
        /// The unpack percentage is forwarded as-is; the controller does no range check.
        /// </summary>
        private void OnUpdateUnpackingProgressChanged(object sender, int e)
        {
            m_controller.UpdateProgressValue(e);
        }

        private void OnUpdateUnpackingProgressErrorChanged(object sender, EventArgs e)
        {
            m_controller.SetErrorStage(m_languageData.InvalidPackageFileFormat);
        }

        /// <summary>
        /// Cancellation is checked only after VerifyAndStartDownload returns, that is, at its first
        /// pending await, so it never interrupts a check or download already under way.
        /// </summary>
        private void OnDownloadWorkerDoWork(object sender, DoWorkEventArgs e)
        {
            // Perform a time consuming operation and report progress.
            VerifyAndStartDownload();

            if (m_worker.CancellationPending)
            {
                e.Cancel = true;
                return;
            }
        }

        /// <summary>
        /// Shuts down only when WebStream says not to continue. Otherwise the download path, or an
        /// error screen, keeps the application alive.
        /// </summary>
        private void OnDownloadWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Explicitly clean up the pending requests and indicate if user
            // chose to discontinue.
            if (!m_webStream.ContinueWithUpdate)
            {
                InvokeInGuiThread(() => DisposeApplication());
            }
        }

        private void OnUpdateDownloadProgressChanged(object sender, S2Updater.Common.Types.ProgressEventArgs e)
        {
            m_controller.UpdateProgressValue(e.ProgressValue);
        }

        private void OnUpdateDownloadProgressErrorChanged(object sender, S2Updater.Common.Types.ProgressErrorEventArgs e)
        {
            m_controller.SetErrorStage(e.ProgressError);
        }

        /// <summary>
        /// The download handlers are removed first. Without that, the next RunWorkerAsync would run
        /// both DoWork handlers and start the download again alongside the unpack.
        /// </summary>
        private void OnUpdateDownloadComplete(object sender, EventArgs e)
        {
            m_worker.DoWork -= OnDownloadWorkerDoWork;
            m_worker.RunWorkerCompleted -= OnDownloadWorkerCompleted;

            m_worker.DoWork += OnInstallerWorkerDoWork;
            m_worker.RunWorkerCompleted += OnInstallerWorkerCompleted;

            m_worker.WorkerSupportsCancellation = true;

            m_worker.RunWorkerAsync();
        }

        private void OnInstallerWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // A cancelled or failed unpack leaves no package to install.
            if (e.Cancelled || e.Error != null)
            {
                m_controller.SetErrorStage(m_languageData.InvalidPackageFileFormat);
                return;
            }
            // Reached only after extraction succeeded without cancellation or exception.
            InstallUpdatePackage();
        }

        /// <summary>
        /// Same shape as the download DoWork. UnpackUpdatePackage calls DisposeWorker on failure,
        /// which sets CancellationPending here so that the completion handler shows the error.
        /// </summary>
        private void OnInstallerWorkerDoWork(object sender, DoWorkEventArgs e)
        {
            // Perform a time consuming operation and report progress.
            UnpackUpdatePackage();

            if (m_worker.CancellationPending)
            {
                e.Cancel = true;
                return;
            }
        }

        /// <summary>
        /// Raised by the controller's close command, which the error stage makes visible.
        /// </summary>
        private void OnCloseApplicationRequested(object sender, EventArgs e)
        {
            DisposeApplication();
        }

        #endregion Event handlers

        #region Dispose

        /// <summary>
        /// Releases resources and then shuts down, and can be reached from several paths. Fields
        /// are nulled after release, so a repeated call skips them, but the worker and controller
        /// are disposed each time.
        /// </summary>
        private void DisposeApplication()
        {
            m_logger.LogInformation(this, "Started disposing updater");

            if (m_webStream != null)
            {
                m_webStream.Dispose();
                m_webStream = null;
            }

            if (m_processManager != null)
            {
                m_processManager.Dispose();
                m_processManager = null;
            }

            if (m_packageManager != null)
            {
                m_packageManager.PackageApplyProgressChanged -= OnUpdateUnpackingProgressChanged;
                m_packageManager.PackageApplyProgressErrorChanged -= OnUpdateUnpackingProgressErrorChanged;
                m_packageManager = null;
            }

            // Disposing the worker does not stop a DoWork handler that is already running.
            m_worker.Dispose();

            if (m_controller != null)
            {
                m_controller.CloseApplicationRequested -= OnCloseApplicationRequested;
                m_controller.Dispose();
            }

            m_logger.LogInformation(this, "Finished disposing updater, closing");
            // Shutdown must run on the UI thread; from another thread it is queued and runs after
            // this method returns.
            InvokeInGuiThread(() => ShutDownUpdater());
        }

        /// <summary>
        /// Only requests cancellation; the DoWork handlers observe it after their work returns.
        /// </summary>
        private void DisposeWorker()
        {
            if (m_worker.IsBusy)
            {
                m_worker.CancelAsync();
            }
        }

        private void ShutDownUpdater()
        {
            // Shut down updater application.
            Application.Current.Shutdown();
        }

        #endregion Dispose

        #region Window control

        /// <summary>
        /// Must run on the UI thread before the worker starts, because the controller is a
        /// DependencyObject and later stages call it straight away.
        /// </summary>
        private void DisplayUpdateScreen()
        {
            m_controller = new UpdateController(m_languageData, m_logger);
            m_controller.CloseApplicationRequested += OnCloseApplicationRequested;

            // Launch update screen
            m_screen = new UpdateScreen();

            (m_screen.GetUpdateScreenView("UpdateScreenView") as UpdateScreenView).DataContext = m_controller;

            m_screen.Show();
        }

        private void HideUpdateScreen()
        {
            // Hides rather than closes the window; the application ends through ShutDownUpdater.
            m_screen.Hide();
        }

        #endregion Window control

        #region Registry Access

        /// <summary>
        /// This method retrieves the Elmerix Hub property. 
        /// Returns null if nothing was found.
        /// </summary>
        /// <param name="property"></param>
        /// <returns></returns>
        public string GetRegistryProperty(string property)
        {
            try
            {
                // Opened read-only under HKEY_LOCAL_MACHINE. A missing key yields null and falls
                // through to return null.
                using (var s2Key = Registry.LocalMachine.OpenSubKey("Software\\Elmerix"))
                {
                    if (s2Key != null)
                    {
                        object value = s2Key.GetValue(property);
                        if (value != null)
                        {
                            // Any value type is stringified, e.g. a numeric value of 1 becomes
                            // "1".
                            return value.ToString();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors such as denied access are logged and reported as null, like a missing
                // value.
                m_logger.LogException(this, ex);
                return null;
            }
            return null;
        }

        #endregion Registry Access

        #region Resource handling

        /// <summary>
        /// Off the UI thread the action is queued with BeginInvoke and the caller continues before
        /// it runs; on the UI thread it runs inline.
        /// </summary>
        private void InvokeInGuiThread(Action f)
        {
            // Ensure execution of all threads
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(f);
            }
            else
            {
                f();
            }
        }

        #endregion Resource handling
    }
}
