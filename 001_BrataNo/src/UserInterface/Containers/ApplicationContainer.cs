/*
 * Acts as the WPF application object and drives the launcher's top-level flow. On startup it shows
 * either a splash screen or the launcher page, then reacts to mediator events. It swaps the single
 * window between the launcher and validation pages, hides or shows that window, starts the updater
 * executable from the registry install folder, restarts Windows or shuts down. Both page
 * containers are built once in the constructor and reused, and ShowPage keeps only one of them
 * loaded at a time. Handlers are attached before any startup decision is made and are detached on
 * the window-closing path.
 */
using Ionic.Zip;
using Microsoft.Win32;
using Newtonsoft.Json;
using BrataNo.Core.Common.RegistryAccess;
using BrataNo.Core.Context;
using BrataNo.Core.Session;
using BrataNo.UserInterface.Controllers.Common;
using BrataNo.UserInterface.Controllers.Launcher;
using BrataNo.UserInterface.Controllers.Validation;
using BrataNo.UserInterface.Mediators;
using BrataNo.UserInterface.Screens;
using BrataNo.UserInterface.Screens.Launcher;
using BrataNo.UserInterface.Screens.Validation;
using BrataNo.UserInterface.Views.Common;
using BrataNo.UserInterface.Views.Launcher;
using BrataNo.UserInterface.Views.Resources;
using BrataNo.UserInterface.Views.Validation;
using System;
using System.IO;
using System.Windows;

namespace BrataNo.UserInterface.Containers
{
    public class ApplicationContainer : Application
    {

        /// <summary>
        /// Resolves the per-user local application data folder, the base for the DxDiag XML path
        /// below.
        /// </summary>
        private static string programDataFolder = Environment.
        GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        /// <summary>
        /// Builds the folder path as local app data, then company name, then product name, then the
        /// DxDiag folder name.
        /// </summary>
        private static string dxDiagXmlLocation = Path.Combine(programDataFolder, BrataNo.Core.Configuration.Product.ProductInformation.CompanyName, BrataNo.Core.Configuration.Product.ProductInformation.ProductName, DXDIAG_XML_FOLDER_NAME);
        private static string dxDiagXmlFileName = Path.Combine(dxDiagXmlLocation, DXDIAG_XML_FILE_NAME);

        #region Static Properties
        /// <summary>
        /// File name of the updater executable, joined to the registry InstallDir value by both
        /// updater-starting methods.
        /// </summary>
        private static string S2_UPDATER_EXEC_NAME { get { return "JallaTiaUpdater.exe"; } }
        /// <summary>
        /// Registry string that means a flag is switched on; Equals compares it exactly, so only
        /// "1" counts, while values such as "true" or " 1" do not.
        /// </summary>
        private static string EnabledOption { get { return "1"; } }
        #endregion //Static Properties

        #region Constructors

        /// <summary>
        /// Reads the session from the context, so the context must not be null. Both page
        /// containers are created here and each builds its views, controllers and bindings in its
        /// own constructor. No event handlers are attached until OnStartup runs.
        /// </summary>
        public ApplicationContainer(ApplicationContext context, Mediator mediator)
        {
            Context = context;
            Mediator = mediator;
            Session = context.Session;

            ApplicationWindow = new ApplicationWindow();
            ValidationContainer = new ValidationContainer(context, mediator);
            LauncherPageContainer = new LauncherPageContainer(context, mediator);
        }

        #endregion //Constructors

        #region Attach Handlers

        /// <summary>
        /// Subscribes to the window's Closing event and to the mediator events handled below. It
        /// must stay paired with DetachHandlers, because a second call would add each delegate
        /// again and every handler would then run twice per event.
        /// </summary>
        public void AttachHandlers()
        {
            ApplicationWindow.Closing += OnCloseApplicationRequested;
            Mediator.SplashScreenClosed += OnSplashScreenClosed;
            Mediator.LauncherInstalled += OnLauncherInstalled;
            Mediator.ValidationRequestReceived += OnValidationRequestReceived;
            Mediator.ValidationRequestProcessed += OnValidationRequestProcessed;
            Mediator.LaunchRequestReceived += OnLaunchRequestReceived;
            Mediator.LaunchRequestProcessed += OnLaunchRequestProcessed;
            Mediator.CloseApplicationRequested += OnCloseApplicationRequested;
            Mediator.RestartWindows += OnRestartWindowsRequested;
            Mediator.UpdateApplicationRequested += OnUpdateApplicationRequested;
            Mediator.UpdateApplicationInitialised += OnUpdateApplicationInitialised;
            Mediator.ErrorWhileWindowHidden += OnErrorWhileWindowHidden;
            Mediator.InitialUpdateApplicationInitialised += OnInitialUpdateApplicationInitialised;
            Mediator.InitialCheckForUpdate += OnInitialCheckForUpdate;
            Mediator.ShutdownApplicationRequested += OnShutdownApplicationRequested;
        }

        #endregion //Attach Handlers

        #region Detach Handlers

        /// <summary>
        /// Removes the same fifteen subscriptions that AttachHandlers adds; it is called from the
        /// Closing handler before Shutdown.
        /// </summary>
        public void DetachHandlers()
        {
            ApplicationWindow.Closing -= OnCloseApplicationRequested;
            Mediator.SplashScreenClosed -= OnSplashScreenClosed;
            Mediator.LauncherInstalled -= OnLauncherInstalled;
            Mediator.ValidationRequestReceived -= OnValidationRequestReceived;
            Mediator.ValidationRequestProcessed -= OnValidationRequestProcessed;
            Mediator.LaunchRequestReceived -= OnLaunchRequestReceived;
            Mediator.LaunchRequestProcessed -= OnLaunchRequestProcessed;
            Mediator.CloseApplicationRequested -= OnCloseApplicationRequested;
            Mediator.RestartWindows -= OnRestartWindowsRequested;
            Mediator.UpdateApplicationRequested -= OnUpdateApplicationRequested;
            Mediator.UpdateApplicationInitialised -= OnUpdateApplicationInitialised;
            Mediator.ErrorWhileWindowHidden -= OnErrorWhileWindowHidden;
            Mediator.InitialCheckForUpdate -= OnInitialCheckForUpdate;
            Mediator.ShutdownApplicationRequested -= OnShutdownApplicationRequested;
            Mediator.InitialUpdateApplicationInitialised -= OnInitialUpdateApplicationInitialised;
        }

        #endregion //Detach Handlers

        #region Application Overrides

        /// <summary>
        /// Handlers are attached before the screen is chosen so that events raised by the splash or
        /// the launcher are heard. Example: ShowInitializationSplash read as "1" shows the splash,
        /// while "0", null or empty goes straight to StartLauncher. A manually started session
        /// shows the splash whatever the registry says.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            AttachHandlers();

            string splashEnabled = RegistryReader.ReadFromRegistry(RegistryConstants.ElmerixRegistryRoot,
                                                                   RegistryConstants.ShowInitializationSplash);
            if (Session.AppStartedManually || (!string.IsNullOrEmpty(splashEnabled) && splashEnabled.Equals(EnabledOption)))
            {
                DisplaySplashScreen();
            }
            else
            {
                StartLauncher();
            }
        }
        #endregion //Application Overrides

        /// <summary>
        /// If DisableUpdateChecks is "1", the launcher page is shown and the mediator is told that
        /// an update is required but disabled. Otherwise a manual start asks the mediator to
        /// request the update. An automatic start instead hides the window and runs the updater,
        /// blocking until it exits.
        /// </summary>
        private void InitialCheckForUpdate()
        {
            string updateDisabled = RegistryReader.ReadFromRegistry(RegistryConstants.ElmerixRegistryRoot,RegistryConstants.DisableUpdateChecks);
            if (!string.IsNullOrEmpty(updateDisabled) && updateDisabled.Equals(EnabledOption))
            {
                ShowPage(LauncherPageContainer);
                Mediator.AlertInitialUpdateRequiredButDisabled();
            }
            else
            {
                if (Session.AppStartedManually)
                {
                    Mediator.AlertInitialUpdateApplicationRequested();
                }
                else
                {
                    ApplicationWindow.Hide();
                    StartUpdaterAndWaitForExit();
                }
            }
        }

        #region Delegates and Events

        private void OnInitialCheckForUpdate(object sender, EventArgs e)
        {
            InitialCheckForUpdate();
        }

        /// <summary>
        /// Matches the window's Closing event through its CancelEventArgs parameter and leaves
        /// Cancel untouched, so the close goes ahead. It disposes the session, unsubscribes every
        /// handler and disposes the validation container before calling Shutdown.
        /// </summary>
        private void OnCloseApplicationRequested(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Session.Dispose();
            DetachHandlers();
            ValidationContainer.Dispose();
            Current.Shutdown();
        }

        private void OnSplashScreenClosed(Object sender, EventArgs e)
        {
            StartLauncher();
        }

        /// <summary>
        /// Makes the validation page current but keeps the window hidden, then forwards any pending
        /// manual request given on the command line.
        /// </summary>
        private void OnLauncherInstalled(Object sender, EventArgs e)
        {
            ShowPage(ValidationContainer);
            ApplicationWindow.Hide();
            ProcessManualRequest();
        }

        private void OnValidationRequestReceived(Object sender, EventArgs e)
        {
            ShowPage(ValidationContainer);
        }

        /// <summary>
        /// The validation page is loaded before the window is hidden, so it stays the current
        /// content and OnErrorWhileWindowHidden can show it again later.
        /// </summary>
        private void OnValidationRequestProcessed(Object sender, EventArgs e)
        {
            ShowPage(ValidationContainer);
            ApplicationWindow.Hide();
        }

        private void OnLaunchRequestReceived(Object sender, EventArgs e)
        {
            ShowPage(ValidationContainer);
        }

        private void OnLaunchRequestProcessed(Object sender, EventArgs e)
        {
            ShowPage(ValidationContainer);
            ApplicationWindow.Hide();
        }

        /// <summary>
        /// Runs shutdown.exe with -r -t 0, which restarts Windows immediately; this method does not
        /// shut the application down itself.
        /// </summary>
        public void OnRestartWindowsRequested(Object sender, EventArgs e)
        {
            ApplicationWindow.Hide();
            Session.Logger.LogInformation(this, "REBOOTING NOW!");
            System.Diagnostics.Process.Start("shutdown.exe", "-r -t 0");
        }

        /// <summary>
        /// This overload takes plain EventArgs. Unlike the Closing overload, it only switches to
        /// the validation page and hides the window, leaving the application running.
        /// </summary>
        public void OnCloseApplicationRequested(Object sender, EventArgs e)
        {
            ShowPage(ValidationContainer);
            ApplicationWindow.Hide();
        }

        /// <summary>
        /// Loads and hides the validation page, then ends the application through Shutdown.
        /// </summary>
        public void OnShutdownApplicationRequested(Object sender, EventArgs e)
        {
            ShowPage(ValidationContainer);
            ApplicationWindow.Hide();
            Current.Shutdown();
        }

        private void OnUpdateApplicationRequested(Object sender, EventArgs e)
        {
            ShowPage(ValidationContainer);
        }

        /// <summary>
        /// Starts the updater without waiting for it, so the UI thread returns at once.
        /// </summary>
        private void OnUpdateApplicationInitialised(Object sender, EventArgs e)
        {
            ApplicationWindow.Hide();
            StartUpdater();
        }

        /// <summary>
        /// Blocking path for the initial update: the caller waits for the updater to exit, and the
        /// mediator is then alerted.
        /// </summary>
        private void OnInitialUpdateApplicationInitialised(object sender, EventArgs e)
        {
            ApplicationWindow.Hide();
            StartUpdaterAndWaitForExit();
        }

        /// <summary>
        /// Shows the hidden window again with whichever page ShowPage last loaded, so errors raised
        /// while hidden become visible.
        /// </summary>
        private void OnErrorWhileWindowHidden(Object sender, EventArgs e)
        {
            ApplicationWindow.Show();
        }

        #endregion //Delegates & Events

        #region Private Methods

        /// <summary>
        /// Unloads the previous page's controller handlers first, so only the current page reacts
        /// to mediator events. Load then refreshes the controller, attaches its handlers and sets
        /// the window content. Setting Topmost to true, showing and activating, then setting it
        /// back to false brings the window to the front once without pinning it there. Passing the
        /// page that is already current unloads it and reloads it.
        /// </summary>
        private void ShowPage(BasePageContainer targetPage)
        {
            if (m_currentPageContainer != null)
            {
                m_currentPageContainer.Unload();
            }

            m_currentPageContainer = targetPage;

            targetPage.Page.Focus();
            m_currentPageContainer.Load(ApplicationWindow);
            ApplicationWindow.Topmost = true;
            ApplicationWindow.Show();
            ApplicationWindow.Activate();
            ApplicationWindow.Topmost = false;
        }

        /// <summary>
        /// A null or empty InstallDir is logged and nothing is started. Otherwise
        /// JallaTiaUpdater.exe is started from that folder and the method returns without waiting.
        /// </summary>
        private void StartUpdater()
        {
            string installationDir = RegistryReader.ReadFromRegistry(RegistryConstants.ElmerixRegistryRoot,
                                                                     RegistryConstants.InstallDir);
            if (string.IsNullOrEmpty(installationDir))
            {
                Session.Logger.LogInformation(this, "Unable to retrieve LANNEVAN installation folder");
                return;
            }
            var updaterFullPath = Path.Combine(installationDir, S2_UPDATER_EXEC_NAME);
            Utilities.Process.ProcessManager.StartProcess(updaterFullPath);
        }

        /// <summary>
        /// Uses the same lookup as StartUpdater but blocks until the updater process exits.
        /// AlertInitialUpdaterDisposed is raised only when the updater was actually run, not when
        /// the install folder is missing.
        /// </summary>
        private void StartUpdaterAndWaitForExit()
        {
            string installationDir = RegistryReader.ReadFromRegistry(RegistryConstants.ElmerixRegistryRoot,
                                                                     RegistryConstants.InstallDir);
            if (string.IsNullOrEmpty(installationDir))
            {
                Session.Logger.LogInformation(this, "Unable to retrieve LANNEVAN installation folder");
                return;
            }
            var updaterFullPath = Path.Combine(installationDir, S2_UPDATER_EXEC_NAME);

            Utilities.Process.ProcessManager.StartProcessAndWaitForExit(updaterFullPath);
            Mediator.AlertInitialUpdaterDisposed();
        }

        /// <summary>
        /// Builds a separate splash window and binds its named view to a new controller; the same
        /// Topmost toggle as in ShowPage brings it forward. CloseSplashScreen only starts a timer,
        /// so this method returns at once. The launcher page appears only after the mediator's
        /// SplashScreenClosed event runs StartLauncher.
        /// </summary>
        private void DisplaySplashScreen()
        {
            var splashScreenController = new SplashScreenController(Context, Mediator);
            var splashScreen = new BrataNo.UserInterface.Views.Common.SplashScreen();
            var splashView = splashScreen.GetSplashScreenView(ViewNames.SplashScreenViewName) as SplashScreenView;
            splashView.DataContext = splashScreenController;
            splashScreen.Topmost = true;
            splashScreen.Show();
            splashScreen.Activate();
            splashScreen.Topmost = false;
            splashScreenController.CloseSplashScreen();
        }

        /// <summary>
        /// Loads the launcher page before raising the update check, so the launcher controller's
        /// handlers are already attached when that alert goes out.
        /// </summary>
        private void StartLauncher()
        {
            string disableUpdates = RegistryReader.ReadFromRegistry(RegistryConstants.ElmerixRegistryRoot,
                                                                    RegistryConstants.DisableUpdateChecks);

            Session.Logger.LogInformation(this, "Starting Cloudpaging launcher page");
            ShowPage(LauncherPageContainer);
            Mediator.AlertCheckForUpdates();
        }

        /// <summary>
        /// Acts only for manual starts: the first program argument is logged and, if not empty,
        /// handed to the data request service.
        /// </summary>
        private void ProcessManualRequest()
        {
            Session.Logger.LogInformation(this, "Checking if there are manual requests pending");
            if (Session.AppStartedManually)
            {
                var programArgs = Session.ProgramArguments;
                Session.Logger.LogInformation(this, "Sending manual request to request service : " + programArgs[0]);
                if (!string.IsNullOrEmpty(programArgs[0]))
                {
                    Context.Services.DataRequestService.ProcessManualRequest(programArgs[0]);
                }
            }
        }
        #endregion //Private methods

        #region Public Properties

        /// <summary>
        /// These references are set only in the constructor; the private setters keep them fixed
        /// for the container's lifetime.
        /// </summary>
        public ApplicationContext Context { get; private set; }

        public Mediator Mediator { get; private set; }

        public Session Session { get; private set; }

        public ApplicationWindow ApplicationWindow { get; private set; }

        public ValidationContainer ValidationContainer { get; private set; }

        public LauncherPageContainer LauncherPageContainer { get; private set; }
        #endregion //Public Properties

        #region Dxdiag.exe Embed
        private const string DXDIAG_XML_FOLDER_NAME = "DxDiag XML";
        private const string DXDIAG_XML_FILE_NAME = "DxDiag.xml";
        private System.Diagnostics.ProcessStartInfo dxDiagInfo;
        private System.Diagnostics.Process dxdiag;
        #endregion

        #region Private Fields
        private bool ProceedInitialization { get; set; } = true;
        /// <summary>
        /// Page container currently loaded into the window; it is null until the first ShowPage and
        /// is replaced, after unloading, on each call.
        /// </summary>
        private BasePageContainer m_currentPageContainer;
        #endregion //Private Fields
    }
}
