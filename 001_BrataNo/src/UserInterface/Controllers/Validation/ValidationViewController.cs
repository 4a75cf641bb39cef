/*
 * Drives the WPF validation and launch progress view by turning events from the request,
 * verification, launcher and remote-client services into view states, held in dependency
 * properties that are changed on the GUI thread. A validation request stores its session
 * parameters and, if given, fetches a configuration first. It then gathers Citrix, WVD and SCCM
 * data, validates the session, sends the result and keeps the device info in Session. A launch
 * request checks Session.UpgradeResponse, installs or updates the matching client, then launches.
 * When versioning data is missing, the pending request stays in m_currentRequest (and
 * m_launchRequest for Cloudpaging) until OnVersioningDataAquired resumes it. Every event
 * subscription in AttachHandlersHook has a matching removal in DetachHandlersHook.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Management;
using System.Xml;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Runtime.Serialization.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using BrataNo.Core.CommonTypes.DataRequest;
using BrataNo.Core.Context;
using BrataNo.Core.Common.Wrapper.DataRequest;
using BrataNo.Core.Common.CommonTypes.Launcher;
using BrataNo.Core.Common.CommonTypes.Versioning;
using BrataNo.UserInterface.Controllers.Common;
using BrataNo.UserInterface.Mediators;
using BrataNo.Core.Common.CommonTypes.SessionValidation;
using BrataNo.Core.CommonTypes.Com;
using BrataNo.Core.Common.CommonTypes.Generic;
using BrataNo.Core.Common.RegistryAccess;
using Utilities.LocalApplicationLauncher;
using Utilities.MessageDownloader;
using Utilities.Json;
using Utilities.LogonSid;
using BrataNo.Core.Wvd.Resources;

namespace BrataNo.UserInterface.Controllers.Validation
{
    /// <summary>
    /// Controls the validation view.
    /// </summary>
    public class ValidationViewController : BaseController
    {
        /// <summary>
        /// Executable paths taken from the validation configuration's LocalApplications list.
        /// GatherValidationData replaces this list on every call, and it is an empty list when the
        /// validation request carried no configuration URL.
        /// </summary>
        private List<string> m_fullpathExes;
        /// <summary>
        /// Citrix report sent with every validation. The constructor sets it to not installed with
        /// no resources. GatherValidationData sets ReceiverInstalled, ReceiverVersion and
        /// AvailableResources only when CitrixClientActive returns true.
        /// </summary>
        private JsonCitrixInfo m_citrixInfo;
        /// <summary>
        /// Null when IgnoreWvd returns true or the subscription file could not be loaded. Otherwise
        /// it holds one entry per tenant, built by SetWvdInfo.
        /// </summary>
        private JsonWvdInfo m_wvdInfo;
        private string m_selfServicePath;
        private string m_selfServiceVersion;
        /// <summary>
        /// Path of the launcher executable read from the registry. GetCitrixData runs it with the
        /// init and poll arguments, and the Citrix launch runs it again. SaveCitrixData persists it
        /// and LoadCitrixData restores it when the values from this instance are not available.
        /// </summary>
        private string m_selfServiceLauncher;
        /// <summary>
        /// Maps a site host to the friendly names found in that site's cache XML. It is set to null
        /// when no site qualifies or gathering throws. In that case nothing is saved to disk and
        /// AvailableResources is sent as null.
        /// </summary>
        private Dictionary<string, string[]> m_citrixAvailableResourcesDict;
        /// <summary>
        /// The key is the site host joined to the resource friendly name with no separator, so host
        /// "hostA" and name "Notepad" give "hostANotepad". The "launch" method builds its lookup
        /// key from ServerHost + ResourceName in the same way, so both sides must keep this format.
        /// </summary>
        private Dictionary<string, string> m_citrixCommandLaunchLines;
        /// <summary>
        /// Set to true only by GatherValidationData when the Citrix client is active. While it is
        /// false, a Citrix launch skips CitrixService and reloads the launch lines and launcher
        /// path from the file saved by SaveCitrixData.
        /// </summary>
        private bool isCitrixInstalled;

        /// <summary>
        /// One entry per distinct session URL host, rebuilt by each GetCitrixServers call.
        /// GetCitrixData walks it to find each site's cache file, and its keys become the host
        /// prefix of the launch line keys.
        /// </summary>
        private Dictionary<string, CitrixServersIDStruct> m_citrixServersWeCareAboutDict;
        /// <summary>
        /// serverID is the registry subkey name, which also names the cache file as serverID
        /// followed by "_Cache.xml". lastRefreshTime keeps the raw registry string and is only
        /// parsed when two subkeys share the same host.
        /// </summary>
        private struct CitrixServersIDStruct
        {
            public string serverID;
            public string lastRefreshTime;
        }

        /// <summary>
        /// These properties are registered without metadata, so each starts at its type default (0,
        /// false or null) until the constructor or a state helper sets it. The view reads them
        /// through the CLR wrappers near the end of the class.
        /// </summary>
        public static readonly DependencyProperty ProgressValueProperty = DependencyProperty.Register("ProgressValue", typeof(int), typeof(ValidationViewController));

        public static readonly DependencyProperty ValidationStatusTextProperty = DependencyProperty.Register("ValidationStatusText", typeof(string), typeof(ValidationViewController));

        public static readonly DependencyProperty IsCloseButtonVisibleProperty = DependencyProperty.Register("IsCloseButtonVisible", typeof(bool), typeof(ValidationViewController));

        public static readonly DependencyProperty IsRestartWindowsButtonVisibleProperty = DependencyProperty.Register("IsRestartWindowsButtonVisible", typeof(bool), typeof(ValidationViewController));

        public static readonly DependencyProperty IsUpdateButtonVisibleProperty = DependencyProperty.Register("IsUpdateButtonVisible", typeof(bool), typeof(ValidationViewController));

        public static readonly DependencyProperty IsProgressBarVisibleProperty = DependencyProperty.Register("IsProgressBarVisible", typeof(bool), typeof(ValidationViewController));

        public static readonly DependencyProperty LaterButtonTextProperty = DependencyProperty.Register("LaterButtonText", typeof(string), typeof(ValidationViewController));

        public static readonly DependencyProperty UpdateButtonTextProperty = DependencyProperty.Register("UpdateButtonText", typeof(string), typeof(ValidationViewController));

        public static readonly DependencyProperty CloseButtonTextProperty = DependencyProperty.Register("CloseButtonText", typeof(string), typeof(ValidationViewController));

        public static readonly DependencyProperty RestartWindowsButtonTextProperty = DependencyProperty.Register("RestartWindowsButtonText", typeof(string), typeof(ValidationViewController));

        public static readonly DependencyProperty MainStateTextProperty = DependencyProperty.Register("MainStateText", typeof(string), typeof(ValidationViewController));

        public static readonly DependencyProperty AdditionalInformationTextProperty = DependencyProperty.Register("AdditionalInformationText", typeof(string), typeof(ValidationViewController));

        public static readonly DependencyProperty ContactSupportTextProperty = DependencyProperty.Register("ContactSupportText", typeof(string), typeof(ValidationViewController));

        /// <summary>
        /// This flag and IsValidationViewErrorState together give the view mode: progress is
        /// true/false, user input is false/false and error is false/true. Only the three
        /// SetValidationView*State helpers write them, so both flags are never true at once.
        /// </summary>
        public static readonly DependencyProperty IsValidationViewProgressStateProperty = DependencyProperty.Register("IsValidationViewProgressState", typeof(bool), typeof(ValidationViewController));

        public static readonly DependencyProperty IsValidationViewErrorStateProperty = DependencyProperty.Register("IsValidationViewErrorState", typeof(bool), typeof(ValidationViewController));

        /// <summary>
        /// Session parameters saved by OnValidateRequestReceived. They are read later, after
        /// asynchronous steps, by GatherValidationData, OnAvailableApplicationsQueried and
        /// OnValidationConfigurationRequestError. m_configurationUrl holds the escaped form
        /// produced by AddBackslashesToToken.
        /// </summary>
        private string m_sessionId = string.Empty;
        private string m_returnUrl = string.Empty;
        private string m_baseUrl = string.Empty;
        private string m_configurationUrl = string.Empty;

        /// <summary>
        /// m_launchRequest is set only by Cloudpaging launch requests, and OnLauncherInstalled and
        /// OnLauncherUpdated run it once the launcher is ready. m_currentRequest holds the latest
        /// virtual, protocol, Parallels RDP, Remote Desktop or Citrix request. The
        /// installation-success and versioning handlers check its runtime type to decide what to
        /// resume. Local, SCCM and retrieve-message requests do not change it.
        /// </summary>
        private JsonVirtualLaunchRequest m_launchRequest;
        private JsonIncomingRequest m_currentRequest;

        /// <summary>
        /// Owned by this controller. Both hooks subscribe to and unsubscribe from their events, so
        /// the objects must already exist when either hook runs.
        /// </summary>
        private LocalApplicationLauncher m_localApplicationLauncher;
        private MessageDownloader m_messageDownloader;

        /// <summary>
        /// Initialises a new instance of the ValidationViewController.
        /// </summary>
        /// <param name="context">The application context which contains cofiguration information and log manager.</param>
        /// <param name="mediator">The mediator which coordinates interaction between the controllers.</param>
        public ValidationViewController(ApplicationContext context, Mediator mediator) : base(context, mediator)
        {
            // Starts in progress mode with only the progress bar visible. RefreshHook resets the
            // same flags later, because error and restart states leave buttons showing.
            IsCloseButtonVisible = false;
            IsUpdateButtonVisible = false;
            IsProgressBarVisible = true;
            IsRestartWindowsButtonVisible = false;

            SetValidationViewProgressState();

            // Each command only forwards to a mediator alert on the GUI thread. The close, update
            // and restart buttons that trigger them become visible through the error, manual
            // update and restart states.
            this.CloseApplicationCommand = new CommandHandler(() => this.InvokeInGuiThread(this.Mediator.AlertCloseApplication));
            this.UpdateApplicationCommand = new CommandHandler(() => this.InvokeInGuiThread(this.Mediator.AlertUpdateApplicationInitialised));
            this.RestartWindowsCommand = new CommandHandler(() => this.InvokeInGuiThread(this.Mediator.AlertRestartWindows));

            // Both are created here because AttachHandlersHook and DetachHandlersHook use them
            // without a null check.
            m_localApplicationLauncher = new LocalApplicationLauncher(this.Logger);
            m_messageDownloader = new MessageDownloader(this.Context.Session.ConfigurationBuilder, this.Logger);

            {
                // If validation runs without an active Citrix client, this not-installed report
                // with null resources is what ValidateSession sends.
                m_citrixInfo = new JsonCitrixInfo();
                m_citrixInfo.ReceiverInstalled = false;
                m_citrixInfo.ReceiverVersion = "";
                m_citrixInfo.AvailableResources = null;
            }
        }

        /// <summary>
        /// Initialises the database service and starts the request monitor of the same
        /// DataRequestService whose events are handled below. It then hides every button and clears
        /// the extra texts, so a state left over from an earlier error or restart prompt does not
        /// carry into the next request.
        /// </summary>
        protected override void RefreshHook()
        {
            this.Services.DatabaseService.InitialiseService();
            this.Services.DataRequestService.StartRequestMonitor();

            IsCloseButtonVisible = false;
            IsUpdateButtonVisible = false;
            IsRestartWindowsButtonVisible = false;
            IsProgressBarVisible = true;

            AdditionalInformationText = string.Empty;
            ContactSupportText = string.Empty;
        }

        /// <summary>
        /// Each subscription here has a matching removal in DetachHandlersHook. A handler added
        /// here without its removal stays subscribed after detaching, and a later attach adds it a
        /// second time, so it would run twice for each event.
        /// </summary>
        protected override void AttachHandlersHook()
        {
            this.Services.VerificationService.SessionValidated += this.OnSessionValidated;
            this.Services.VerificationService.SessionValidationError += this.OnValidationError;
            this.Services.DataRequestService.VirtualLaunchRequestReceived += this.OnVirtualLaunchRequestReceived;
            this.Services.DataRequestService.SccmLaunchRequestReceived += this.OnSccmLaunchRequestReceived;
            this.Services.DataRequestService.CitrixLaunchRequestReceived += this.OnCitrixLaunchRequestReceived;
            this.Services.DataRequestService.LocalLaunchRequestReceived += this.OnLocalLaunchRequestReceived;
            this.Services.DataRequestService.ValidateRequestReceived += this.OnValidateRequestReceived;
            this.Services.DataRequestService.ProtocolLaunchRequestReceived += this.OnProtocolLaunchRequestReceived;
            this.Services.DataRequestService.RetrieveMessageRequestReceived += this.OnRetrieveMessageRequestReceived;
            this.Services.DataRequestService.ParallelsRdpLaunchRequestReceived += this.OnParallelsRdpLaunchRequestReceived;
            this.Services.DataRequestService.RemoteDesktopRdpLaunchRequestReceived += this.OnRemoteDesktopRdpLaunchRequestReceived;
            this.Services.DataRequestService.ValidationDataSent += this.OnDataSent;
            this.Services.DataRequestService.DataRequestError += this.OnDataRequestError;
            this.Services.DataRequestService.UnknownMessageFormatReceived += this.OnUnknownMessageFormatReceived;
            this.Services.DataRequestService.VersioningDataAquired += this.OnVersioningDataAquired;
            this.Services.DataRequestService.ValidationConfigurationAquired += this.OnValidationConfigurationAquired;
            this.Services.DataRequestService.ValidationConfigurationRequestError += this.OnValidationConfigurationRequestError;
            this.Services.DataRequestService.DataRequestWarning += this.OnDataRequestWarning;
            this.Services.DataRequestService.PortAssignmentFailed += this.OnPortAssignmentFailed;
            this.Services.SccmComService.AvailableApplicationsQueried += this.OnAvailableApplicationsQueried;
            this.Services.SccmComService.ApplicationInstalledChecked += this.OnCheckApplicationInstalled;
            this.Services.SccmComService.SccmLaunchError += this.OnSccmLaunchError;
            this.Services.SccmComService.SccmGatheringDataError += this.OnSccmGatheringDataError;
            this.Services.SccmComService.SccmFoundApplication += this.OnSccmFoundApplication;
            this.Services.ComService.MainApplicationAdded += this.OnMainApplicationAdded;
            this.Services.ComService.MachineInfoGathered += this.OnMachineInfoGathered;
            this.Services.ComService.DependenciesLaunched += this.OnDependenciesLaunched;
            this.Services.ComService.TokenFileDownloaded += this.OnTokenFileDownloaded;
            this.Services.ComService.LaunchError += this.OnLaunchError;
            this.Services.LauncherService.LauncherInstalled += this.OnLauncherInstalled;
            this.Services.LauncherService.LauncherInstallationError += this.OnLauncherInstallationError;
            // The local launcher and message downloader are private objects, so their events are
            // wired here together with the service events.
            m_localApplicationLauncher.ApplicationLaunchSuccess += this.OnApplicationLaunchSuccess;
            m_localApplicationLauncher.ApplicationLaunchError += this.OnApplicationLaunchError;
            m_messageDownloader.MessageDownloadSuccess += this.OnMessageDownloadSuccess;
            m_messageDownloader.MessageDownloadError += this.OnMessageDownloadError;

            this.Services.VmwareService.VmwareLaunchSuccess += this.OnVmwareLaunchSuccess;
            this.Services.VmwareService.VmwareLaunchError += this.OnVmwareLaunchError;
            this.Services.VmwareService.VmwareLaunchProgress += this.OnVmwareLaunchProgress;
            this.Services.VmwareService.VmwareInstallationSuccess += this.OnVmwareInstallationSuccess;
            this.Services.VmwareService.VmwareInstallationNeedsRestart += this.OnVmwareInstallationNeedsRestart;
            this.Services.VmwareService.VmwareInstallationError += this.OnVmwareInstallationError;

            this.Services.ParallelsService.ParallelsLaunchSuccess += this.OnParallelsLaunchSuccess;
            this.Services.ParallelsService.ParallelsLaunchProgress += this.OnParallelsLaunchProgress;
            this.Services.ParallelsService.ParallelsLaunchError += this.OnParallelsLaunchError;
            this.Services.ParallelsService.ParallelsInstallationSuccess += this.OnParallelsInstallationSuccess;
            this.Services.ParallelsService.ParallelsInstallationNeedsRestart += this.OnParallelsInstallationNeedsRestart;
            this.Services.ParallelsService.ParallelsInstallationError += this.OnParallelsInstallationError;

            this.Services.CitrixService.CitrixLaunchSuccess += this.OnCitrixLaunchSuccess;
            this.Services.CitrixService.CitrixLaunchProgress += this.OnCitrixLaunchProgress;
            this.Services.CitrixService.CitrixLaunchError += this.OnCitrixLaunchError;

            this.Services.LauncherService.LauncherUpdated += this.OnLauncherUpdated;

            this.Services.RemoteDesktopService.RemoteDesktopLaunchSuccess += this.OnRemoteDesktopLaunchSuccess;
            this.Services.RemoteDesktopService.RemoteDesktopLaunchProgress += this.OnRemoteDesktopLaunchProgress;
            this.Services.RemoteDesktopService.RemoteDesktopRdpFileDownloaded += this.OnRemoteDesktopRdpFileDownloaded;
            this.Services.RemoteDesktopService.RemoteDesktopLaunchError += this.OnRemoteDesktopLaunchError;
            this.Services.RemoteDesktopService.RemoteDesktopInstallationSuccess += this.OnRemoteDesktopInstallationSuccess;
            this.Services.RemoteDesktopService.RemoteDesktopInstallationNeedsRestart += this.OnRemoteDesktopInstallationNeedsRestart;
            this.Services.RemoteDesktopService.RemoteDesktopInstallationError += this.OnRemoteDesktopInstallationError;
            this.Services.RemoteDesktopService.RemoteDesktopInstallingOrUpdating += this.OnRemoteDesktopInstallingOrUpdating;
            this.Services.RemoteDesktopService.RemoteDesktopInstallationProgress += this.OnRemoteDesktopInstallationProgress;
        }
        /// <summary>
        /// Continues the update path started in OnVirtualLaunchRequestReceived. The event carries
        /// no request, so the stored m_launchRequest is run. It runs with the Session.DeviceInfo
        /// that OnDataSent saved during validation. When a restart is required, it shows the
        /// restart prompt and launches nothing.
        /// </summary>
        async void OnLauncherUpdated(object sender, LauncherUpdatedEventArgs e)
        {
            this.Logger.LogInformation(this, "Launcher successfully updated");

            // If restart is not required, show the "Gathering device info" state and launch
            if (!e.ToRestart)
            {
                InvokeInGuiThread(this.SetLauncherUpdatedState);
                // The 100 ms pause comes after the state change is queued for the GUI thread and
                // before the launch request starts.
                await Task.Delay(100);
                // Starts the Cloudpaging chain, which reports back through MachineInfoGathered,
                // DependenciesLaunched, TokenFileDownloaded, MainApplicationAdded or LaunchError.
                this.Services.ComService.ExecuteCloudpagingLaunchRequest(m_launchRequest, Session.DeviceInfo);
            }
            else
            {
                InvokeInGuiThread(this.SetLauncherNeedsRestartState);
            }
        }
        /// <summary>
        /// Must mirror AttachHandlersHook exactly, one removal for each addition, including the
        /// local launcher and message downloader events.
        /// </summary>
        protected override void DetachHandlersHook()
        {
            this.Services.VerificationService.SessionValidated -= this.OnSessionValidated;
            this.Services.VerificationService.SessionValidationError -= this.OnValidationError;
            this.Services.DataRequestService.VirtualLaunchRequestReceived -= this.OnVirtualLaunchRequestReceived;
            this.Services.DataRequestService.SccmLaunchRequestReceived -= this.OnSccmLaunchRequestReceived;
            this.Services.DataRequestService.CitrixLaunchRequestReceived -= this.OnCitrixLaunchRequestReceived;
            this.Services.DataRequestService.LocalLaunchRequestReceived -= this.OnLocalLaunchRequestReceived;
            this.Services.DataRequestService.ValidateRequestReceived -= this.OnValidateRequestReceived;
            this.Services.DataRequestService.ProtocolLaunchRequestReceived -= this.OnProtocolLaunchRequestReceived;
            this.Services.DataRequestService.RetrieveMessageRequestReceived -= this.OnRetrieveMessageRequestReceived;
            this.Services.DataRequestService.ParallelsRdpLaunchRequestReceived -= this.OnParallelsRdpLaunchRequestReceived;
            this.Services.DataRequestService.RemoteDesktopRdpLaunchRequestReceived -= this.OnRemoteDesktopRdpLaunchRequestReceived;
            this.Services.DataRequestService.ValidationDataSent -= this.OnDataSent;
            this.Services.DataRequestService.DataRequestError -= this.OnDataRequestError;
            this.Services.DataRequestService.UnknownMessageFormatReceived -= this.OnUnknownMessageFormatReceived;
            this.Services.DataRequestService.VersioningDataAquired -= this.OnVersioningDataAquired;
            this.Services.DataRequestService.ValidationConfigurationAquired -= this.OnValidationConfigurationAquired;
            this.Services.DataRequestService.ValidationConfigurationRequestError -= this.OnValidationConfigurationRequestError;
            this.Services.DataRequestService.DataRequestWarning -= this.OnDataRequestWarning;
            this.Services.DataRequestService.PortAssignmentFailed -= this.OnPortAssignmentFailed;
            this.Services.SccmComService.AvailableApplicationsQueried -= this.OnAvailableApplicationsQueried;
            this.Services.SccmComService.ApplicationInstalledChecked -= this.OnCheckApplicationInstalled;
            this.Services.SccmComService.SccmLaunchError -= this.OnSccmLaunchError;
            this.Services.SccmComService.SccmGatheringDataError -= this.OnSccmGatheringDataError;
            this.Services.SccmComService.SccmFoundApplication -= this.OnSccmFoundApplication;
            this.Services.ComService.MainApplicationAdded -= this.OnMainApplicationAdded;
            this.Services.ComService.MachineInfoGathered -= this.OnMachineInfoGathered;
            this.Services.ComService.DependenciesLaunched -= this.OnDependenciesLaunched;
            this.Services.ComService.TokenFileDownloaded -= this.OnTokenFileDownloaded;
            this.Services.ComService.LaunchError -= this.OnLaunchError;
            this.Services.LauncherService.LauncherInstalled -= this.OnLauncherInstalled;
            this.Services.LauncherService.LauncherInstallationError -= this.OnLauncherInstallationError;
            m_localApplicationLauncher.ApplicationLaunchSuccess -= this.OnApplicationLaunchSuccess;
            m_localApplicationLauncher.ApplicationLaunchError -= this.OnApplicationLaunchError;
            m_messageDownloader.MessageDownloadSuccess -= this.OnMessageDownloadSuccess;
            m_messageDownloader.MessageDownloadError -= this.OnMessageDownloadError;

            this.Services.VmwareService.VmwareLaunchSuccess -= this.OnVmwareLaunchSuccess;
            this.Services.VmwareService.VmwareLaunchProgress -= this.OnVmwareLaunchProgress;
            this.Services.VmwareService.VmwareLaunchError -= this.OnVmwareLaunchError;
            this.Services.VmwareService.VmwareInstallationSuccess -= this.OnVmwareInstallationSuccess;
            this.Services.VmwareService.VmwareInstallationNeedsRestart -= this.OnVmwareInstallationNeedsRestart;
            this.Services.VmwareService.VmwareInstallationError -= this.OnVmwareInstallationError;

            this.Services.ParallelsService.ParallelsLaunchSuccess -= this.OnParallelsLaunchSuccess;
            this.Services.ParallelsService.ParallelsLaunchProgress -= this.OnParallelsLaunchProgress;
            this.Services.ParallelsService.ParallelsLaunchError -= this.OnParallelsLaunchError;
            this.Services.ParallelsService.ParallelsInstallationSuccess -= this.OnParallelsInstallationSuccess;
            this.Services.ParallelsService.ParallelsInstallationNeedsRestart -= this.OnParallelsInstallationNeedsRestart;
            this.Services.ParallelsService.ParallelsInstallationError -= this.OnParallelsInstallationError;

            this.Services.CitrixService.CitrixLaunchSuccess -= this.OnCitrixLaunchSuccess;
            this.Services.CitrixService.CitrixLaunchProgress -= this.OnCitrixLaunchProgress;
            this.Services.CitrixService.CitrixLaunchError -= this.OnCitrixLaunchError;

            this.Services.LauncherService.LauncherUpdated -= this.OnLauncherUpdated;

            this.Services.RemoteDesktopService.RemoteDesktopLaunchSuccess -= this.OnRemoteDesktopLaunchSuccess;
            this.Services.RemoteDesktopService.RemoteDesktopLaunchProgress -= this.OnRemoteDesktopLaunchProgress;
            this.Services.RemoteDesktopService.RemoteDesktopLaunchError -= this.OnRemoteDesktopLaunchError;
            this.Services.RemoteDesktopService.RemoteDesktopRdpFileDownloaded -= this.OnRemoteDesktopRdpFileDownloaded;
            this.Services.RemoteDesktopService.RemoteDesktopInstallationSuccess -= this.OnRemoteDesktopInstallationSuccess;
            this.Services.RemoteDesktopService.RemoteDesktopInstallationNeedsRestart -= this.OnRemoteDesktopInstallationNeedsRestart;
            this.Services.RemoteDesktopService.RemoteDesktopInstallationError -= this.OnRemoteDesktopInstallationError;
            this.Services.RemoteDesktopService.RemoteDesktopInstallingOrUpdating -= this.OnRemoteDesktopInstallingOrUpdating;
            this.Services.RemoteDesktopService.RemoteDesktopInstallationProgress -= this.OnRemoteDesktopInstallationProgress;
        }

        /// <summary>
        /// Stops the request monitor first and then deletes the port association stored for the
        /// current logon SID, taken from GetLogonSid.
        /// </summary>
        protected override void DisposeHook()
        {
            this.Services.DataRequestService.StopRequestMonitor();
            this.Services.DatabaseService.DeletePortAssociationOnShutdown(GetLogonSid.getLogonSid());
        }

        #region ==================== EVENT HANDLERS FOR REQUEST ACTIONS ====================

        /// <summary>
        /// Handles a Cloudpaging launch. Without cached versioning data, it asks for the data with
        /// true and polls Session.UpgradeResponse. If the data still has not arrived, it asks again
        /// with false and leaves the rest to OnVersioningDataAquired. With data, it launches,
        /// updates or installs the launcher. Updates and installs finish in OnLauncherUpdated or
        /// OnLauncherInstalled.
        /// </summary>
        private async void OnVirtualLaunchRequestReceived(object sender, DataRequestEventArgs<JsonVirtualLaunchRequest> e)
        {
            Logger.LogInformation(this, "Launch request received and processed");

            InvokeInGuiThread(this.Mediator.AlertLaunchRequestReceived);

            // Both fields get the same reference. OnVersioningDataAquired treats the Cloudpaging
            // request as pending only while m_currentRequest still equals m_launchRequest, and any
            // later request breaks that equality.
            m_currentRequest = m_launchRequest = e.RequestData;
            InvokeInGuiThread(this.SetLaunchRequestReceivedState);

            if (Session.UpgradeResponse == null)
            {
                InvokeInGuiThread(this.SetGatheringDeviceInfoState);
                Services.DataRequestService.GetVersioningData(true);

                // Polls every 100 ms. The budget goes 8000, 7900, ... 0 and the loop breaks when
                // it drops to -100, so it waits at most 81 rounds, about 8.1 seconds. It also ends
                // early as soon as OnVersioningDataAquired stores a response.
                int timeoutMs = 8000;
                while (Session.UpgradeResponse == null)
                {
                    await Task.Delay(100);
                    timeoutMs -= 100;
                    if (timeoutMs < 0)
                    {
                        break;
                    }
                }
            }

            // The second request, with false, does not wait here. OnVersioningDataAquired installs
            // the launcher directly for a pending Cloudpaging request unless the event sets
            // skipLauncherInstaller, and it does not check the installed or up-to-date status
            // first.
            if (Session.UpgradeResponse == null)
            {
                InvokeInGuiThread(this.SetGatheringDeviceInfoState);
                Services.DataRequestService.GetVersioningData(false);
            }
            else
            {
                // An installed, current launcher launches at once. An outdated one is updated and
                // a missing one is installed. The awaited calls only start that work, and the
                // launch itself happens in the LauncherUpdated or LauncherInstalled handler.
                if (this.Services.LauncherService.IsLauncherInstalled())
                {
                    // Check if the launcher is up to date.
                    if (this.Services.LauncherService.IsUpToDate(Session.UpgradeResponse.ResponseData.Cloudpaging))
                    {
                        InvokeInGuiThread(this.SetLaunchingMainApplicationState);
                        this.Services.ComService.ExecuteCloudpagingLaunchRequest(e.RequestData, Session.DeviceInfo);
                    }
                    else
                    {
                        InvokeInGuiThread(this.SetInstallingLauncherState);
                        await this.Services.LauncherService.UpdateLauncher(Session.UpgradeResponse.ResponseData.Cloudpaging);
                    }
                }
                else
                {
                    InvokeInGuiThread(this.SetInstallingLauncherState);
                    await this.Services.LauncherService.InstallLauncher(Session.UpgradeResponse.ResponseData.Cloudpaging);
                }
            }
        }

        /// <summary>
        /// Moves the bar from 30 straight to 40, because dependency launching follows device info
        /// gathering with no separate event in between.
        /// </summary>
        private void OnMachineInfoGathered(object sender, EventArgs e)
        {
            InvokeInGuiThread(this.SetDeviceInfoGatheredState);
            InvokeInGuiThread(this.SetLaunchingDependenciesState);
        }

        private void OnDependenciesLaunched(object sender, EventArgs e)
        {
            // Dependencies are done and the token file download is next, so the bar moves to 70.
            InvokeInGuiThread(this.SetDownloadingTokenFileState);
        }

        private void OnTokenFileDownloaded(object sender, EventArgs e)
        {
            // The bar shows 80 for the finished token download and then 90 while the main
            // application is added.
            InvokeInGuiThread(this.SetTokenFileDownloadedState);
            InvokeInGuiThread(this.SetLaunchingMainApplicationState);
        }

        private void OnMainApplicationAdded(object sender, EventArgs e)
        {
            // The success end of the Cloudpaging chain. The mediator is told that the request was
            // processed, and no view state is set here.
            InvokeInGuiThread(this.Mediator.AlertLaunchRequestProcessed);
        }

        private void OnLaunchError(object sender, EventArgs e)
        {
            InvokeInGuiThread(this.SetLaunchErrorState);
        }

        /// <summary>
        /// Same continuation as OnLauncherUpdated after a fresh install, but without the pause. It
        /// reruns m_launchRequest or shows the restart prompt when the installer asks for a
        /// restart.
        /// </summary>
        private void OnLauncherInstalled(object sender, LauncherInstalledEventArgs e)
        {
            if (!e.ToRestart)
            {
                InvokeInGuiThread(this.SetGatheringDeviceInfoState);
                this.Services.ComService.ExecuteCloudpagingLaunchRequest(m_launchRequest, Session.DeviceInfo);
            }
            else
            {
                InvokeInGuiThread(this.SetLauncherNeedsRestartState);
            }
        }

        private void OnLauncherInstallationError(object sender, EventArgs e)
        {
            InvokeInGuiThread(this.SetLaunchErrorState);
        }

        /// <summary>
        /// Handles a protocol launch for VMware or Parallels, chosen by Product and checked against
        /// the URI schema at the start of Message. A missing product is treated as VMware. Installs
        /// and updates go through InstallOrUpdateLauncher, and the launch then comes from the
        /// matching installation-success handler, which reads m_currentRequest.
        /// </summary>
        private void OnProtocolLaunchRequestReceived(object sender, DataRequestEventArgs<JsonProtocolLaunchRequest> e)
        {
            InvokeInGuiThread(this.SetLaunchRequestReceivedState);
            InvokeInGuiThread(this.Mediator.AlertLaunchRequestReceived);

            m_currentRequest = e.RequestData;
            // Without cached versioning data, it only requests the data and returns.
            // OnVersioningDataAquired repeats the product and schema checks and then calls
            // InstallOrUpdateLauncher without testing whether the client is already installed.
            if (Session.UpgradeResponse == null)
            {
                Services.DataRequestService.GetVersioningData(false);
                return;
            }

            if (e.RequestData.RequestBody.Parameters.Product != null)
            // Product for Vmware VDI or Parallels RDP is specified    
            {
                if (e.RequestData.RequestBody.Parameters.Product.Equals(JsonRequestProductType.Vmware))
                {
                    // Only a Message that starts with JsonUriSchema.Vmware is launched for this
                    // product. Any other message is logged and shown as a launch error, and
                    // nothing is installed.
                    if (e.RequestData.RequestBody.Parameters.Message.StartsWith(JsonUriSchema.Vmware))
                    {
                        // Only an installed, current client launches directly. A missing client
                        // and an outdated one both go through InstallOrUpdateLauncher, and
                        // OnVmwareInstallationSuccess then launches from m_currentRequest.
                        if (this.Services.VmwareService.IsLauncherInstalled())
                        {
                            if (this.Services.VmwareService.IsUpToDate(Session.UpgradeResponse.ResponseData.VmwareViewWin))
                            {
                                InvokeInGuiThread(this.SetLaunchingMainApplicationState);
                                this.Services.VmwareService.LaunchVmwareResource(e.RequestData);
                            }
                            else
                            {
                                InvokeInGuiThread(this.SetInstallingVmwareState);
                                this.Services.VmwareService.InstallOrUpdateLauncher(Session.UpgradeResponse.ResponseData.VmwareViewWin);
                            }
                        }
                        else
                        {
                            InvokeInGuiThread(this.SetInstallingVmwareState);
                            this.Services.VmwareService.InstallOrUpdateLauncher(Session.UpgradeResponse.ResponseData.VmwareViewWin);
                        }
                    }
                    else
                    {
                        Logger.LogError(this, "URI Schema " + e.RequestData.RequestBody.Parameters.Message + " is not permitted for product " + e.RequestData.RequestBody.Parameters.Product);
                        InvokeInGuiThread(this.SetLaunchErrorState);
                    }

                }
                else if (e.RequestData.RequestBody.Parameters.Product.Equals(JsonRequestProductType.Parallels))
                {
                    // Parallels accepts either of two schemas. The protocol variant
                    // LaunchParallelsResourceFromProtocol is used here, and
                    // OnParallelsInstallationSuccess picks the same variant when m_currentRequest
                    // is a JsonProtocolLaunchRequest.
                    if (e.RequestData.RequestBody.Parameters.Message.StartsWith(JsonUriSchema.ParallelsTuxClient) || e.RequestData.RequestBody.Parameters.Message.StartsWith(JsonUriSchema.ParallelsPrlClient))
                    {
                        if (this.Services.ParallelsService.IsLauncherInstalled())
                        {
                            if (this.Services.ParallelsService.IsUpToDate(Session.UpgradeResponse.ResponseData.ParallelsRdpWin))
                            {
                                InvokeInGuiThread(this.SetLaunchingMainApplicationState);
                                this.Services.ParallelsService.LaunchParallelsResourceFromProtocol(e.RequestData);
                            }
                            else
                            {
                                InvokeInGuiThread(this.SetInstallingParallelsState);
                                this.Services.ParallelsService.InstallOrUpdateLauncher(Session.UpgradeResponse.ResponseData.ParallelsRdpWin);
                            }
                        }
                        else
                        {
                            InvokeInGuiThread(this.SetInstallingParallelsState);
                            this.Services.ParallelsService.InstallOrUpdateLauncher(Session.UpgradeResponse.ResponseData.ParallelsRdpWin);
                        }
                    }
                    else
                    {
                        Logger.LogError(this, "URI Schema " + e.RequestData.RequestBody.Parameters.Message + " is not permitted for product " + e.RequestData.RequestBody.Parameters.Product);
                        InvokeInGuiThread(this.SetLaunchErrorState);
                    }
                }
                else
                {
                    // Product is incorrectly specified
                    InvokeInGuiThread(this.Mediator.AlertUpdateApplication);
                    // An unrecognised product leads to the manual update prompt with the update
                    // button, the same result as an unknown message format. A bad schema, by
                    // contrast, gives a launch error.
                    InvokeInGuiThread(this.SetManualUpdateState);
                }
            }
            else  // Treat other requests like Vmware (for backwards compatibility)
            {
                // With no product, only the VMware schema is accepted, so a Parallels schema is
                // rejected here even though it is allowed when Product names Parallels. The log
                // line concatenates the null Product as empty text.
                if (e.RequestData.RequestBody.Parameters.Message.StartsWith(JsonUriSchema.Vmware))
                {
                    if (this.Services.VmwareService.IsLauncherInstalled())
                    {
                        // Check if the launcher is up to date.
                        if (this.Services.VmwareService.IsUpToDate(Session.UpgradeResponse.ResponseData.VmwareViewWin))
                        {
                            InvokeInGuiThread(this.SetLaunchingMainApplicationState);
                            this.Services.VmwareService.LaunchVmwareResource(e.RequestData);
                        }
                        else
                        {
                            InvokeInGuiThread(this.SetInstallingVmwareState);
                            this.Services.VmwareService.InstallOrUpdateLauncher(Session.UpgradeResponse.ResponseData.VmwareViewWin);
                        }
                    }
                    else
                    {
                        InvokeInGuiThread(this.SetInstallingVmwareState);
                        this.Services.VmwareService.InstallOrUpdateLauncher(Session.UpgradeResponse.ResponseData.VmwareViewWin);
                    }
                }
                else
                {
                    Logger.LogError(this, "URI Schema " + e.RequestData.RequestBody.Parameters.Message + " is not permitted for product " + e.RequestData.RequestBody.Parameters.Product);
                    InvokeInGuiThread(this.SetLaunchErrorState);
                }
            }
        }

        /// <summary>
        /// The VMware service events map directly onto the mediator's processed alert, the generic
        /// launch progress state and the launch error state.
        /// </summary>
        private void OnVmwareLaunchSuccess(object sender, EventArgs e)
        {
            this.InvokeInGuiThread(this.Mediator.AlertLaunchRequestProcessed);
        }

        private void OnVmwareLaunchProgress(object sender, EventArgs e)
        {
            this.InvokeInGuiThread(this.SetLaunchProgressState);
        }

        private void OnVmwareLaunchError(object sender, EventArgs e)
        {
            this.InvokeInGuiThread(this.SetLaunchErrorState);
        }


        /// <summary>
        /// Resumes the launch after the client installs, but only for a pending protocol request.
        /// Any other value of m_currentRequest, including null or a Parallels RDP request, ends in
        /// a launch error.
        /// </summary>
        private void OnVmwareInstallationSuccess(object sender, EventArgs e)
        {
            if ((m_currentRequest != null) && m_currentRequest.GetType() == typeof(JsonProtocolLaunchRequest))
            {
                InvokeInGuiThread(this.SetLaunchingMainApplicationState);
                this.Services.VmwareService.LaunchVmwareResource((JsonProtocolLaunchRequest)m_currentRequest);
            }
            else
            {
                Logger.LogError(this, "Unknown request after VMware player is installed.");
                InvokeInGuiThread(this.SetLaunchErrorState);
            }
        }


        /// <summary>
        /// Installation finished but needs a reboot, so the restart prompt replaces the progress
        /// view and nothing is launched.
        /// </summary>
        private void OnVmwareInstallationNeedsRestart(object sender, EventArgs e)
        {
            this.InvokeInGuiThread(this.SetLauncherNeedsRestartState);
        }


        private void OnVmwareInstallationError(object sender, EventArgs e)
        {
            this.InvokeInGuiThread(this.SetLaunchErrorState);
        }

        /// <summary>
        /// Handles a Parallels RDP launch with the same shape as the protocol path. Without
        /// versioning data, it requests the data and returns, and OnVersioningDataAquired then
        /// installs or updates. OnParallelsInstallationSuccess launches once installation succeeds.
        /// </summary>
        private void OnParallelsRdpLaunchRequestReceived(object sender, DataRequestEventArgs<JsonParallelsRdpLaunchRequest> e)
        {
            InvokeInGuiThread(this.SetLaunchRequestReceivedState);
            InvokeInGuiThread(this.Mediator.AlertLaunchRequestReceived);

            m_currentRequest = e.RequestData;
            if (Session.UpgradeResponse == null)
            {
                Services.DataRequestService.GetVersioningData(false);
                return;
            }

            if (this.Services.ParallelsService.IsLauncherInstalled())
            {
                // Check if the launcher is up to date.
                if (this.Services.ParallelsService.IsUpToDate(Session.UpgradeResponse.ResponseData.ParallelsRdpWin))
                {
                    InvokeInGuiThread(this.SetLaunchingMainApplicationState);
                    this.Services.ParallelsService.LaunchParallelsResource(e.RequestData);
                }
                else
                {
                    // IsUpdateNeeded only chooses between the upgrading and installing status
                    // texts. Both cases call the same InstallOrUpdateLauncher.
                    if (this.Services.ParallelsService.IsUpdateNeeded(Session.UpgradeResponse.ResponseData.ParallelsRdpWin))
                      InvokeInGuiThread(this.SetUpgradingParallelsState);
                    else
                      InvokeInGuiThread(this.SetInstallingParallelsState);
                    this.Services.ParallelsService.InstallOrUpdateLauncher(Session.UpgradeResponse.ResponseData.ParallelsRdpWin);
                }
            }
            else
            {
                if (this.Services.ParallelsService.IsUpdateNeeded(Session.UpgradeResponse.ResponseData.ParallelsRdpWin))
                  InvokeInGuiThread(this.SetUpgradingParallelsState);
                else
                  InvokeInGuiThread(this.SetInstallingParallelsState);
                this.Services.ParallelsService.InstallOrUpdateLauncher(Session.UpgradeResponse.ResponseData.ParallelsRdpWin);
            }
        }

        /// <summary>
        /// The Parallels launch events map onto the processed alert, the generic launch progress
        /// state and the launch error state, as for VMware.
        /// </summary>
        private void OnParallelsLaunchSuccess(object sender, EventArgs e)
        {
            this.InvokeInGuiThread(this.Mediator.AlertLaunchRequestProcessed);
        }

        private void OnParallelsLaunchProgress(object sender, EventArgs e)
        {
            this.InvokeInGuiThread(this.SetLaunchProgressState);
        }

        private void OnParallelsLaunchError(object sender, EventArgs e)
        {
            this.InvokeInGuiThread(this.SetLaunchErrorState);
        }

        /// <summary>
        /// Resumes whichever Parallels request is pending, calling the launch method that matches
        /// its type. The check uses exact GetType equality, so a subclass of either request type
        /// falls through to the error branch.
        /// </summary>
        private void OnParallelsInstallationSuccess(object sender, EventArgs e)
        {
            if ((m_currentRequest != null) && m_currentRequest.GetType() == typeof(JsonParallelsRdpLaunchRequest))
            {
                InvokeInGuiThread(this.SetLaunchingMainApplicationState);
                this.Services.ParallelsService.LaunchParallelsResource((JsonParallelsRdpLaunchRequest)m_currentRequest);
            }
            else if ((m_currentRequest != null) && m_currentRequest.GetType() == typeof(JsonProtocolLaunchRequest))
            {
                InvokeInGuiThread(this.SetLaunchingMainApplicationState);
                this.Services.ParallelsService.LaunchParallelsResourceFromProtocol((JsonProtocolLaunchRequest)m_currentRequest);
            }
            else
            {
                Logger.LogError(this, "Unknown request after Parallels client is installed.");
                InvokeInGuiThread(this.SetLaunchErrorState);
            }
        }

        /// <summary>
        /// A reboot is needed before the Parallels client can be used, so the restart prompt is
        /// shown instead of launching.
        /// </summary>
        private void OnParallelsInstallationNeedsRestart(object sender, EventArgs e)
        {
            this.InvokeInGuiThread(this.SetLauncherNeedsRestartState);
        }

        private void OnParallelsInstallationError(object sender, EventArgs e)
        {
            this.InvokeInGuiThread(this.SetLaunchErrorState);
        }


        /// <summary>
        /// Handles a Remote Desktop RDP launch. Without versioning data, it defers to
        /// OnVersioningDataAquired. Otherwise it launches, or installs or updates first, and
        /// OnRemoteDesktopInstallationSuccess then launches the stored request.
        /// </summary>
        private void OnRemoteDesktopRdpLaunchRequestReceived(object sender, DataRequestEventArgs<JsonRemoteDesktopRdpLaunchRequest> e)
        {
            Logger.LogInformation(this, "RemoteDesktop Launch Request Received!");
            InvokeInGuiThread(this.SetLaunchRequestReceivedState);
            InvokeInGuiThread(this.Mediator.AlertLaunchRequestReceived);

            m_currentRequest = e.RequestData;
            if (Session.UpgradeResponse == null)
            {
                Services.DataRequestService.GetVersioningData(false);
                return;
            }

            if (this.Services.RemoteDesktopService.IsLauncherInstalled())
            {
                // Check if the launcher is up to date.
                if (this.Services.RemoteDesktopService.IsUpToDate(Session.UpgradeResponse.ResponseData.RemoteDesktopWin))
                {
                    InvokeInGuiThread(this.SetLaunchingMainApplicationState);
                    this.Services.RemoteDesktopService.LaunchRemoteDesktopResource(e.RequestData);
                }
                else
                {
                    // As with Parallels, IsUpdateNeeded only selects the upgrading or installing
                    // text. The install call is the same in both cases.
                    if (this.Services.RemoteDesktopService.IsUpdateNeeded(Session.UpgradeResponse.ResponseData.RemoteDesktopWin))
                      InvokeInGuiThread(this.SetUpgradingRemoteDesktopState);
                    else
                      InvokeInGuiThread(this.SetInstallingRemoteDesktopState);
                    this.Services.RemoteDesktopService.InstallOrUpdateLauncher(Session.UpgradeResponse.ResponseData.RemoteDesktopWin);
                }
            }
            else
            {
                if (this.Services.RemoteDesktopService.IsUpdateNeeded(Session.UpgradeResponse.ResponseData.RemoteDesktopWin))
                  InvokeInGuiThread(this.SetUpgradingRemoteDesktopState);
                else
                  InvokeInGuiThread(this.SetInstallingRemoteDesktopState);
                this.Services.RemoteDesktopService.InstallOrUpdateLauncher(Session.UpgradeResponse.ResponseData.RemoteDesktopWin);
            }
        }

        /// <summary>
        /// A successful Remote Desktop launch ends the request through the mediator, with no state
        /// change of its own.
        /// </summary>
        private void OnRemoteDesktopLaunchSuccess(object sender, EventArgs e)
        {
            this.InvokeInGuiThread(this.Mediator.AlertLaunchRequestProcessed);
        }

        private void OnRemoteDesktopLaunchProgress(object sender, EventArgs e)
        {
            InvokeInGuiThread(this.SetLaunchProgressState);
        }

        private void OnRemoteDesktopLaunchError(object sender, EventArgs e)
        {
            InvokeInGuiThread(this.SetLaunchErrorState);
        }

        /// <summary>
        /// Only a pending JsonRemoteDesktopRdpLaunchRequest is resumed after installation. Anything
        /// else in m_currentRequest ends in a launch error.
        /// </summary>
        private void OnRemoteDesktopInstallationSuccess(object sender, EventArgs e)
        {
            if ((m_currentRequest != null) && m_currentRequest.GetType() == typeof(JsonRemoteDesktopRdpLaunchRequest))
            {
                InvokeInGuiThread(this.SetLaunchingMainApplicationState);
                this.Services.RemoteDesktopService.LaunchRemoteDesktopResource((JsonRemoteDesktopRdpLaunchRequest)m_currentRequest);
            }
            else
            {
                Logger.LogError(this, "Unknown request after Remote Desktop client is installed.");
                InvokeInGuiThread(this.SetLaunchErrorState);
            }
        }

        private void OnRemoteDesktopInstallationNeedsRestart(object sender, EventArgs e)
        {
            this.InvokeInGuiThread(this.SetLauncherNeedsRestartState);
        }

        private void OnRemoteDesktopInstallationError(object sender, EventArgs e)
        {
            // Uses its own error state, which is the launch error layout with a Remote Desktop
            // specific status text.
            InvokeInGuiThread(this.SetRemoteDesktopInstallationErrorState);
        }

        private void OnRemoteDesktopInstallingOrUpdating(object sender, EventArgs e)
        {
            // The service reports that installing or updating has started, which puts the bar back
            // to 10 in progress mode.
            InvokeInGuiThread(this.SetRemoteDesktopInstallingOrUpdating);
        }

        private void OnRemoteDesktopInstallationProgress(object sender, EventArgs e)
        {
            // Each progress event adds 20 to the bar rather than setting a fixed value.
            InvokeInGuiThread(this.SetRemoteDesktopInstallationProgressState);
        }
        private void OnRemoteDesktopRdpFileDownloaded(object sender, EventArgs e)
        {
            // The RDP file has arrived, so the bar jumps to 80 ahead of the launch.
            InvokeInGuiThread(this.SetRemoteDesktopRdpFileDownloadState);
        }

        /// <summary>
        /// Event handler that executes when a sccm request is received.
        /// </summary>
        private async void OnSccmLaunchRequestReceived(object sender, DataRequestEventArgs<JsonSccmLaunchRequest> e)
        {
            // The SCCM path does not touch m_currentRequest. It initialises the COM service and
            // asks whether the application is installed. OnCheckApplicationInstalled then launches
            // it, installs it or shows an error.
            Logger.LogInformation(this, "Sccm Launch request received and processed");

            InvokeInGuiThread(this.Mediator.AlertLaunchRequestReceived);
            await Task.Delay(100);
            InvokeInGuiThread(this.SetLaunchRequestReceivedState);
            await Task.Delay(100);

            JsonSccmLaunchParameters launchInfo = e.RequestData.RequestBody.Parameters;
            Logger.LogInformation(this, "Initialising SCCM Com components");
            // InitialiseComService must run before CheckApplicationInstalled. The service is
            // uninitialised again in OnCheckApplicationInstalled once a status other than
            // InitialNotInstalled arrives.
            Services.SccmComService.InitialiseComService();
            Services.SccmComService.CheckApplicationInstalled(launchInfo, false);
        }

        /// <summary>
        /// Installs an SCCM application and launches once installed
        /// </summary>
        /// <param name="launchParameters">Additional app launch info</param>
        private async void InstallSccmApplication(JsonSccmLaunchParameters launchParameters)
        {
            // Only exceptions thrown by the calls inside this block are caught here and shown as a
            // launch error. The installation result is not awaited here.
            try
            {
                Logger.LogInformation(this, "Launching SCCM application installation");

                InvokeInGuiThread(this.SetPreparingSccmLaunchState);
                await Task.Delay(100);

                Services.SccmComService.SccmInstallApplication(launchParameters);
            }
            catch (Exception ex)
            {
                Logger.LogException(this, ex);
                InvokeInGuiThread(this.SetLaunchErrorState);
            }
        }

        /// <summary>
        /// Event handler that executes when a citrix request is received.
        /// </summary>
        private async void OnCitrixLaunchRequestReceived(object sender, DataRequestEventArgs<JsonCitrixLaunchRequest> e)
        {
            // Handles a Citrix launch. When isCitrixInstalled is true, the request is first handed
            // to CitrixService. In both cases the method then launches through the launcher
            // executable itself, using the "launch" or "qlaunch" method, and ends with the
            // processed alert or a launch error.
            Logger.LogInformation(this, "Citrix Launch request received.");
            this.InvokeInGuiThread(this.SetLaunchRequestReceivedState);
            m_currentRequest = e.RequestData;
            if (isCitrixInstalled)
            {
                this.InvokeInGuiThread(this.SetLaunchingMainApplicationState);
                this.Services.CitrixService.LaunchCitrixResource(e.RequestData);
            }
            else
            {
                Logger.LogInformation(this, "No Citrix installed. can't launch Citrix resource");
            }


            InvokeInGuiThread(this.Mediator.AlertLaunchRequestReceived);
            await Task.Delay(100);
            InvokeInGuiThread(this.SetLaunchRequestReceivedState);
            await Task.Delay(100);

            // If reading the parameters throws, launchInfo stays null and the method ends in the
            // launch error state.
            JsonCitrixLaunchParameters launchInfo = null;
            try
            {
                launchInfo = e.RequestData.RequestBody.Parameters;
            }
            catch (Exception)
            {
            }

            // Without a Citrix gather in this instance, the launch lines and launcher path come
            // from the file that SaveCitrixData wrote. A load failure clears launchInfo, which
            // also leads to the error state.
            if (!isCitrixInstalled)
            {
                try
                {
                    m_citrixCommandLaunchLines = JsonSerializer.LoadCitrixData(out m_selfServiceLauncher);
                }
                catch (Exception)
                {
                    launchInfo = null;
                }
            }

            // Only a null launchInfo or an unknown method sets this flag. A failed lookup or
            // process start inside the two branches is just logged, and the request still ends
            // with AlertLaunchRequestProcessed.
            Boolean hasErrorInOperation = false;
            if (launchInfo != null)
            {
                // string.Equals is an ordinal, case-sensitive match, so a method value of "Launch"
                // goes to the unknown-method branch.
                if (launchInfo.LaunchMethod.Equals("launch"))
                {
                    string launchLine;
                    // Looks up the key built from ServerHost + ResourceName, for example "hostA" +
                    // "Notepad" gives "hostANotepad". It matches only if GetCitrixData stored that
                    // friendly name for that host.
                    if (m_citrixCommandLaunchLines.TryGetValue(launchInfo.ServerHost + launchInfo.ResourceName, out launchLine))
                    {
                        // Launch resource by calling SelfService.exe with launch line and system parameters
                        string commandLine = m_selfServiceLauncher + " " + launchLine + " " + launchInfo.CmdLineParams;
                        Logger.LogInformation(this, "Citrix method 'launch' is launching: " + commandLine);
                        using Process oProcess = new Process();
                        // The arguments are the stored launch line, followed by the command line
                        // parameters as one quoted, escaped argument when they are not empty.
                        // Launch line L with parameters a"b gives L "a\"b".
                        oProcess.StartInfo.FileName = m_selfServiceLauncher;
                        oProcess.StartInfo.Arguments = launchLine;
                        if (!string.IsNullOrEmpty(launchInfo.CmdLineParams))
                        {
                            oProcess.StartInfo.Arguments += " \"" + EscapeQuotedArgument(launchInfo.CmdLineParams) + "\"";
                        }
                        try
                        {
                            if (oProcess.Start())
                            {
                                // Waiting for max 2.5 sec
                                oProcess.WaitForExit(2500);
                                Logger.LogInformation(this, "Process " + m_selfServiceLauncher + " exit with code " + oProcess.ExitCode.ToString());
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.LogError(this, "Error launching process " + m_selfServiceLauncher + ". Exception: " + ex.Message);
                        }
                    }
                    else
                    {
                        // Serious programming issue. Citrix launches located in "launch" method must be read before.
                        Logger.LogError(this, "Citrix launch error: Can't get Citrix Command Line Launch");
                    }
                }
                else if (launchInfo.LaunchMethod.Equals("qlaunch"))
                {
                    // Launch resource by calling SelfService.exe with "-qlaunch" param
                    string commandLine = m_selfServiceLauncher + " -qlaunch \"" + launchInfo.ResourceName + "\" \"" + launchInfo.CmdLineParams + "\"";
                    Logger.LogInformation(this, "Citrix method 'qlaunch' is launching: " + commandLine);
                    using Process oProcess = new Process();
                    oProcess.StartInfo.FileName = m_selfServiceLauncher;
                    // Both values are escaped and quoted. Resource "Notepad" with no parameters
                    // gives -qlaunch  "Notepad" "", because EscapeQuotedArgument returns null,
                    // which concatenates as empty text.
                    oProcess.StartInfo.Arguments = " -qlaunch  \"" + EscapeQuotedArgument(launchInfo.ResourceName) + "\" \"" + EscapeQuotedArgument(launchInfo.CmdLineParams) + "\"";
                    try
                    {
                        if (oProcess.Start())
                        {
                            // WaitForExit with no timeout blocks the thread running this handler
                            // until the launcher process exits. The "launch" branch, by contrast,
                            // waits at most 2.5 seconds.
                            oProcess.WaitForExit();
                            Logger.LogInformation(this, "Process " + m_selfServiceLauncher + " exit with code " + oProcess.ExitCode.ToString());
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.LogError(this, "Error launching process " + m_selfServiceLauncher + ". Exception: " + ex.Message);
                    }
                }
                else
                {
                    Logger.LogError(this, "Unknown Citrix launch method: " + launchInfo.LaunchMethod);
                    hasErrorInOperation = true;
                }
            }
            else
            {
                hasErrorInOperation = true;
            }

            Logger.LogInformation(this, "Citrix Launch request processed.");
            if (!hasErrorInOperation)
            {
                this.InvokeInGuiThread(this.Mediator.AlertLaunchRequestProcessed);
            }
            else
            {
                this.InvokeInGuiThread(this.SetLaunchErrorState);
            }
        }

        /// <summary>
        /// Escapes a value so that it stays a single quoted command line argument.
        /// </summary>
        private static string EscapeQuotedArgument(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }
            // Doubles any run of backslashes that comes before a quote and then escapes the quote.
            // a"b becomes a\"b, and a\"b (one backslash) becomes a\\\"b (three backslashes).
            string escaped = Regex.Replace(value, "(\\\\*)\"", "$1$1\\\"");
            // Doubles trailing backslashes so they cannot escape the closing quote the caller
            // appends. C:\dir\ becomes C:\dir\\, and wrapped in quotes it parses back to C:\dir\.
            return Regex.Replace(escaped, "(\\\\+)$", "$1$1");
        }

        /// <summary>
        /// The CitrixService events map onto the processed alert, the generic launch progress state
        /// and the launch error state.
        /// </summary>
        private void OnCitrixLaunchSuccess(object sender, EventArgs e)
        {
            this.InvokeInGuiThread(this.Mediator.AlertLaunchRequestProcessed);
        }

        private void OnCitrixLaunchProgress(object sender, EventArgs e)
        {
            this.InvokeInGuiThread(this.SetLaunchProgressState);
        }

        private void OnCitrixLaunchError(object sender, EventArgs e)
        {
            this.InvokeInGuiThread(this.SetLaunchErrorState);
        }

        /// <summary>
        /// Event handler that executes when a local request is received.
        /// </summary>
        private async void OnLocalLaunchRequestReceived(object sender, DataRequestEventArgs<JsonLocalLaunchRequest> e)
        {
            // A local launch leaves m_currentRequest unchanged. The launcher reports back through
            // ApplicationLaunchSuccess or ApplicationLaunchError.
            Logger.LogInformation(this, "Local launch request received and processed");

            InvokeInGuiThread(this.SetLaunchingMainApplicationState);
            await Task.Delay(100);

            InvokeInGuiThread(this.Mediator.AlertLaunchRequestReceived);
            await Task.Delay(100);

            m_localApplicationLauncher.ExecuteLaunchRequest(e.RequestData);
        }

        /// <summary>
        /// Event handler that executes when the local application launches without error.
        /// </summary>
        private void OnApplicationLaunchSuccess(object sender, EventArgs e)
        {
            this.InvokeInGuiThread(this.Mediator.AlertLaunchRequestProcessed);
        }

        /// <summary>
        /// Event handler that executes when the local application launches with an error.
        /// </summary>
        private void OnApplicationLaunchError(object sender, EventArgs e)
        {
            this.InvokeInGuiThread(this.SetLaunchErrorState);
        }

        /// <summary>
        /// Event handler that executes when a retrieve message request is received.
        /// </summary>
        private void OnRetrieveMessageRequestReceived(object sender, DataRequestEventArgs<JsonRetrieveMessageRequest> e)
        {
            // Shows the launch-style progress view with a retrieve-message status. The downloaded
            // text is then passed back to DataRequestService.ProcessRetrievedMessage, and a
            // download failure shows the launch error state.
            InvokeInGuiThread(this.SetRetrieveMessageRequestReceivedState);
            Logger.LogInformation(this, "Retrieve message request received.");

            m_messageDownloader.DownloadMessage(e.RequestData);
        }

        /// <summary>
        /// Event handler that executes when the message downloader downloads a message.
        /// </summary>
        private void OnMessageDownloadSuccess(object sender, string message)
        {
            this.Services.DataRequestService.ProcessRetrievedMessage(message);
        }

        /// <summary>
        /// Event handler that executes when there is an error downloading the message.
        /// </summary>
        private void OnMessageDownloadError(object sender, EventArgs e)
        {
            this.InvokeInGuiThread(this.SetLaunchErrorState);
        }

        /// <summary>
        /// Event handler that executes when a validate request is received.
        /// </summary>
        private async void OnValidateRequestReceived(object sender, DataRequestEventArgs<JsonValidateRequest> e)
        {
            // Starts a validation. It can drop the cached versioning data, saves the session
            // parameters in fields for the asynchronous steps, then fetches the configuration or
            // gathers data right away. The result arrives through SessionValidated or
            // SessionValidationError.
            Logger.LogInformation(this, "Validate request received and processed");
            if (e.InvalidateUpgradeResponse)
            {
                Logger.LogInformation(this, "Instition ID has changed. Invalidate cached upgrade response.");
                // Clearing the cache makes the next launch request find UpgradeResponse null and
                // fetch versioning data again.
                Session.UpgradeResponse = null;
            }

            this.InvokeInGuiThread(this.Mediator.AlertValidationRequestReceived);
            InvokeInGuiThread(this.SetValidationRequestReceivedState);

            await Task.Delay(100);

            InvokeInGuiThread(this.SetValidatingSessionState);

            await Task.Delay(100);
            m_sessionId = e.RequestData.RequestBody.Parameters.SessionId;
            m_returnUrl = e.RequestData.RequestBody.Parameters.ReturnUrl;
            m_baseUrl = e.RequestData.RequestBody.Parameters.BaseUrl;

            // With a configuration URL, the flow continues in OnValidationConfigurationAquired,
            // which calls GatherValidationData with the response, or in
            // OnValidationConfigurationRequestError. Without one, data is gathered at once with an
            // empty local application list.
            if (e.RequestData.RequestBody.Parameters.ConfigurationUrl != null)
            {
                m_configurationUrl = AddBackslashesToToken(e.RequestData.RequestBody.Parameters.ConfigurationUrl);
                await Services.DataRequestService.GetValidationConfiguration(m_configurationUrl);
            }
            else
            {
                GatherValidationData();
            }

		}
        /// <summary>
        /// Splits at the first '=' and prefixes each '/' after it with a backslash, so
        /// "x?token=a/b" becomes "x?token=a\/b". The URL must contain an '='; otherwise indexing
        /// the second part throws. Later '=' signs stay inside the token part.
        /// </summary>
        private String AddBackslashesToToken(String configurationUrl)
        {
            String[] splittedConfigurationUrl = configurationUrl.Split(new[] { '=' }, 2);
            String configurationUrlToken = splittedConfigurationUrl[1].Replace("/","\\/");
            return splittedConfigurationUrl[0]+"="+configurationUrlToken;
        }
        /// <summary>
        /// Builds the Citrix, WVD and SCCM data sent with a validation, then validates. When an
        /// SCCM client is active, ValidateSession is called later from
        /// OnAvailableApplicationsQueried. The Citrix and WVD fields must therefore be filled
        /// before the SCCM branch at the end.
        /// </summary>
        private void GatherValidationData(JsonValidationConfigurationResponse validationConfigurationResponse = null)
        {
            if (validationConfigurationResponse != null)
            {
                // Copies the configuration's executable list. The response, its AdditionalInfo and
                // LocalApplications must be non-null for this to succeed.
                m_fullpathExes = new List<string>(validationConfigurationResponse.ResponseData.AdditionalInfo.LocalApplications.FullpathExes);
            }
            else
            {
                m_fullpathExes = new List<string>();
            }

            // Gathering Citrix client information
            Logger.LogInformation(this, "Gathering Citrix client information");

            if (CitrixClientActive())
            {
                // Fresh dictionaries for each gather keep one validation's sites and launch lines
                // from mixing with the next.
                m_citrixAvailableResourcesDict = new Dictionary<string, string[]>();
                m_citrixCommandLaunchLines = new Dictionary<string, string>();

                // Firstly Citrix client must be installed. Check for registry key for Citrix client.
                m_citrixInfo.ReceiverInstalled = true;
                isCitrixInstalled = true;
                // These registry reads have no try of their own. CitrixClientActive has already
                // read the version value from the same root before this point.
                m_selfServicePath = RegistryReader.ReadFromRegistry(RegistryConstants.CitrixRegistryRootDazzle, RegistryConstants.CitrixSelfServicePath);
                m_selfServiceVersion = RegistryReader.ReadFromRegistry(RegistryConstants.CitrixRegistryRootDazzle, RegistryConstants.CitrixVersion);
                m_selfServiceLauncher = RegistryReader.ReadFromRegistry(RegistryConstants.CitrixRegistryRootDazzle, RegistryConstants.CitrixSelfServiceLauncher);
                m_citrixInfo.ReceiverVersion = m_selfServiceVersion;
                Logger.LogInformation(this, "Citrix Receiver is installed at location " + m_selfServicePath + ". Version is: " + m_selfServiceVersion);

                // Get Citrix XMLs only if Citrix user is logged at any server this user has registry for.
                if (GetCitrixServers())
                {
                    // Write down necessary registry values
                    WriteDownCitrixRegistryKeys();
                    // SelfServie.exe initialisation
                    try
                    {
                        // Starts the launcher, waits for it and parses each site's cache XML. Any
                        // exception leaves AvailableResources null and skips saving.
                        GetCitrixData();
                    }
                    catch (Exception ex)
                    {
                        Logger.LogWarning(this, "Can't gather Citrix data, exception: " + ex.Message);
                        m_citrixAvailableResourcesDict = null;
                    }

                }
                else
                {
                    // No qualifying site, so there are no resources to report or save.
                    m_citrixAvailableResourcesDict = null;
                    Logger.LogInformation(this, "No login at any Citrix servers or no valid local configuration of any Citrix server found.");
                }



            }

            // Saves the launch lines and launcher path only when resources were gathered. A later
            // Citrix launch reads this file back whenever isCitrixInstalled is false.
            if (m_citrixAvailableResourcesDict != null)
            {
                // Save Citrix data in local text file.
                JsonSerializer.SaveCitrixData(m_citrixCommandLaunchLines, m_selfServiceLauncher);
            }

            m_citrixInfo.AvailableResources = m_citrixAvailableResourcesDict;
            Logger.LogInformation(this, "Finished gathering necessary Citrix data");
            // End of gathering Citrix client information

			// WVD Gathering Data
            var wvdSubscriptions = LoadWvdSubscriptions();

            // WVD info is sent only when not disabled in the registry and the subscription file
            // could be read. Otherwise null is sent.
            if (!IgnoreWvd())
            {
                if (wvdSubscriptions != null)
                {
                    m_wvdInfo = new JsonWvdInfo();
                    SetWvdInfo(m_wvdInfo, wvdSubscriptions);
                }
                else
                {
                    m_wvdInfo = null;
                }
            }
            else
            {
                m_wvdInfo = null;
            }

            // Gathering SCCM client information
            if (Services.SccmComService.SccmClientActive())
            {
                Services.SccmComService.QueryAvailableApplications();
            }
            else
            {
                // No need to do SCCM validation. Try validate right away.
                ValidateSession(m_sessionId, m_returnUrl, m_configurationUrl, m_baseUrl, m_fullpathExes, null, m_citrixInfo, m_wvdInfo);
            }
        }
        /// <summary>
        /// Saves the base URL through the Windows service and then runs the verification service's
        /// validation. A failed save is only logged, and validation still runs. The callers here
        /// discard the returned flag.
        /// </summary>
        private bool ValidateSession(string sessionId, string returnUrl, string configurationUrl, string m_baseUrl, List<string> fullpathExes, List<string> sccmAvailableApps, JsonCitrixInfo citrixInfo, JsonWvdInfo wvdInfo)
        {
            // Write down baseUrl to the registry
            if (string.IsNullOrEmpty(m_baseUrl))
            {
                // Derives the base URL by removing the submit path, so
                // "<root>/api/user-session/submit-validation" becomes "<root>". The parameter
                // named m_baseUrl hides the field of the same name, so this derived value is used
                // only within this call.
                m_baseUrl = returnUrl.Replace("/api/user-session/submit-validation", "");
                Logger.LogInformation(this, "There is no baseUrl in validation request. baseUrl assembled from returnUrl. baseUrl is: " + m_baseUrl);
            }
            else
            {
                Logger.LogInformation(this, "Found baseUrl in the validation request. baseUrl is: " + m_baseUrl);
            }

            try
            {
                Logger.LogInformation(this, "Writing baseUrl to the registry: " + m_baseUrl);
                bool succeeded = false;
                // The service client is disposed straight after the call. An exception or a false
                // result leaves the registry unchanged and is only logged.
                using (BrataNo.Core.WinService.AAWinService winService = new BrataNo.Core.WinService.AAWinService())
                {
                    succeeded = winService.SaveBaseUrl(m_baseUrl);
                }
                if (!succeeded)
                {
                    Logger.LogWarning(this, "Failed to write base url to the registry.");
                }
            }
            catch (System.Exception ex)
            {
                Logger.LogException(this, "Exception caught while writing base url to registry.", ex);
            }
            // end of write base url to registry

            return Services.VerificationService.ValidateSession(sessionId, returnUrl, configurationUrl, fullpathExes, sccmAvailableApps, citrixInfo, wvdInfo);
        }

        private void OnAvailableApplicationsQueried(object sender, SccmAvailableAppsEventArgs e)
        {
            // Completes the SCCM branch of GatherValidationData using the fields stored earlier in
            // the validation, plus the application list carried by the event.
            Logger.LogInformation(this, "Queried SCCM available apps, starting validation");
            // Gathering SCCM client information complete. Try validate.
            ValidateSession(m_sessionId, m_returnUrl, m_configurationUrl, m_baseUrl, m_fullpathExes, e.AvailableApplications, m_citrixInfo, m_wvdInfo);
        }

        /// <summary>
        /// Acts on the SCCM install status. On first report of not installed, it starts
        /// installation and leaves the COM service initialised. For any other status it
        /// uninitialises the service, then launches the installed application or shows a launch
        /// error.
        /// </summary>
        private async void OnCheckApplicationInstalled(object sender, SccmAppInstallStatusEventArgs e)
        {
			if (e.ApplicationStatus.Equals(SccmAppInstallStatus.InitialNotInstalled))
            {
                Logger.LogInformation(this, "SCCM client application is not installed - triggering installation");
                InstallSccmApplication(e.LaunchParameters);
            }
            else
            {
                // After getting the installation status. De-initialise the SCCM com service
                Logger.LogInformation(this, "SCCM client installation status checked");
                Logger.LogInformation(this, "Deinitialising SCCM Com components");
                Services.SccmComService.UninitialiseComService();

                // Try to install or launch the app
                try
                {
                    if (e.ApplicationStatus.Equals(SccmAppInstallStatus.Installed))
                    {
                        InvokeInGuiThread(this.SetLaunchingSccmApplicationState);
                        await Task.Delay(100);

                        Logger.LogInformation(this, "Launching SCCM application : " + Environment.ExpandEnvironmentVariables(e.LaunchParameters.LaunchExecutable));
                        // Environment variables in the stored executable path are expanded before
                        // starting it, so "%ProgramFiles%\Tool\tool.exe" resolves against this
                        // machine's folders.
                        Utilities.Process.ProcessManager.StartProcess(Environment.ExpandEnvironmentVariables(e.LaunchParameters.LaunchExecutable));
                        InvokeInGuiThread(this.Mediator.AlertLaunchRequestProcessed);
                    }
                    else
                    {
                        // Any status other than Installed at this point counts as a failed
                        // install.
                        InvokeInGuiThread(this.SetLaunchErrorState);
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(this, ex);
                    InvokeInGuiThread(this.SetLaunchErrorState);
                }
            }
        }

        private void OnSccmLaunchError(object sender, EventArgs e)
        {
            this.InvokeInGuiThread(this.SetLaunchErrorState);
        }

        private void OnSccmGatheringDataError(object sender, EventArgs e)
        {
            // An SCCM failure while gathering data happens during validation, so it shows the
            // validation error rather than the launch error.
            this.InvokeInGuiThread(this.SetValidationErrorState);
        }

        private void OnSccmFoundApplication(object sender, GenericEventArgs<string> e)
        {
            // Shows the string supplied by the SCCM service as the status line, passing it through
            // InvokeInGuiThread's argument overload.
            this.InvokeInGuiThread(this.SetSccmFoundApplication, e.Value);
        }

        /// <summary>
        /// Shows 50 and then 70 before handing the verification service's URI and data to the
        /// request service, which reports back through ValidationDataSent.
        /// </summary>
        private async void OnSessionValidated(object sender, SessionValidationEventArgs args)
        {
            this.InvokeInGuiThread(this.SetSessionValidatedState);

            await Task.Delay(100);

            this.InvokeInGuiThread(this.SetSendingValidationDataState);

            await Task.Delay(100);

            Services.DataRequestService.SendValidationData(args.ValidationUri, args.ValidationData);
        }

        private async void OnDataSent(object sender, SessionValidationEventArgs args)
        {
            InvokeInGuiThread(this.SetValidationDataSentState);

            await Task.Delay(100);

            Logger.LogInformation(this, "Saving Machine Info in the session.");

            // Keeps the device info from the sent data. Later Cloudpaging launches pass
            // Session.DeviceInfo to ExecuteCloudpagingLaunchRequest.
            Session.DeviceInfo = args.ValidationData.ClientActionResponse.JsonValidationData.JsonDeviceInfo;

            InvokeInGuiThread(this.Mediator.AlertValidationRequestProcessed);
        }

        private void OnValidationError(object sender, SessionValidationEventArgs e)
        {
            // Shows the error, and when the event carries a URI, still sends its validation data,
            // so the result reaches the server even on failure.
            this.InvokeInGuiThread(this.SetValidationErrorState);

            if (e.ValidationUri != null)
            {
                Services.DataRequestService.SendValidationData(e.ValidationUri, e.ValidationData);
            }
        }

        private void OnDataRequestError(object sender, EventArgs e)
        {
            InvokeInGuiThread(this.SetDataRequestErrorState);
        }

        private void OnUnknownMessageFormatReceived(object sender, EventArgs e)
        {
            this.InvokeInGuiThread(this.Mediator.AlertUpdateApplication);
            this.InvokeInGuiThread(this.SetManualUpdateState);
        }

        /// <summary>
        /// Stores a successful versioning response and resumes whichever launch was waiting for it,
        /// judged from m_currentRequest and m_launchRequest. Unlike the request handlers, most
        /// branches call InstallOrUpdateLauncher without first checking whether the client is
        /// installed. The installation-success handlers then perform the launch.
        /// </summary>
        private void OnVersioningDataAquired(object sender, VersioningDataAquiredEventArgs e)
        {
            if (e.Status == VersioningDataAquiredStatus.Success)
            {
                Logger.LogInformation(this, "Saving versioning request in the session.");
                Session.UpgradeResponse = e.VersioningData;

                // Only while the Cloudpaging request is the latest one; a later request replaces it.
                if (m_launchRequest != null && m_currentRequest == m_launchRequest && m_launchRequest.RequestBody.ApplicationType.Equals(JsonLaunchRequestTypes.CloudpagingLaunch))
                {
                    // With skipLauncherInstaller set, only the response is stored. If the polling
                    // loop in OnVirtualLaunchRequestReceived is still waiting, it sees the
                    // response and runs its own install, update or launch decision.
                    if (!e.skipLauncherInstaller)
                    {
                    this.Services.LauncherService.InstallLauncher(Session.UpgradeResponse.ResponseData.Cloudpaging);
                    }
                }
                else if ((m_currentRequest != null) && (m_currentRequest.GetType() == typeof(JsonProtocolLaunchRequest)))
                {
                    JsonProtocolLaunchRequest launchRequest = (JsonProtocolLaunchRequest)m_currentRequest;
                    if (launchRequest.RequestBody.Parameters.Product != null)
                    {
                        if (launchRequest.RequestBody.Parameters.Product.Equals(JsonRequestProductType.Vmware))
                        {
                            if (launchRequest.RequestBody.Parameters.Message.StartsWith(JsonUriSchema.Vmware))
                            {
                                this.Services.VmwareService.InstallOrUpdateLauncher(Session.UpgradeResponse.ResponseData.VmwareViewWin);
                            }
                            else
                            {
                                Logger.LogError(this, "URI Schema " + launchRequest.RequestBody.Parameters.Message + " is not permitted for product " + launchRequest.RequestBody.Parameters.Product);
                                InvokeInGuiThread(this.SetLaunchErrorState);
                            }
                        }
                        else if (launchRequest.RequestBody.Parameters.Product.Equals(JsonRequestProductType.Parallels))
                        {
                            if (launchRequest.RequestBody.Parameters.Message.StartsWith(JsonUriSchema.ParallelsTuxClient) || launchRequest.RequestBody.Parameters.Message.StartsWith(JsonUriSchema.ParallelsPrlClient))
                            {
                                this.Services.ParallelsService.InstallOrUpdateLauncher(Session.UpgradeResponse.ResponseData.ParallelsRdpWin);
                            }
                            else
                            {
                                Logger.LogError(this, "URI Schema " + launchRequest.RequestBody.Parameters.Message + " is not permitted for product " + launchRequest.RequestBody.Parameters.Product);
                                InvokeInGuiThread(this.SetLaunchErrorState);
                            }
                        }
                        else
                        {
                            // Product is incorrectly specified
                            this.InvokeInGuiThread(this.Mediator.AlertUpdateApplication);
                            this.InvokeInGuiThread(this.SetManualUpdateState);
                        }
                    }
                    else
                    {
                        // Support backwards compatibility
                        if (launchRequest.RequestBody.Parameters.Message.StartsWith(JsonUriSchema.Vmware))
                        {
                            this.Services.VmwareService.InstallOrUpdateLauncher(Session.UpgradeResponse.ResponseData.VmwareViewWin);
                        }
                        else
                        {
                            Logger.LogError(this, "URI Schema " + launchRequest.RequestBody.Parameters.Message + " is not permitted for product " + launchRequest.RequestBody.Parameters.Product);
                            InvokeInGuiThread(this.SetLaunchErrorState);
                        }
                    }
                }
                else if ((m_currentRequest != null) && (m_currentRequest.GetType() == typeof(JsonParallelsRdpLaunchRequest)))
                {
                    // The Parallels RDP request is resumed by always calling
                    // InstallOrUpdateLauncher, and IsUpdateNeeded only picks the status text.
                    if (this.Services.ParallelsService.IsUpdateNeeded(Session.UpgradeResponse.ResponseData.ParallelsRdpWin))
                      InvokeInGuiThread(this.SetUpgradingParallelsState);
                    else
                      InvokeInGuiThread(this.SetInstallingParallelsState);
                    this.Services.ParallelsService.InstallOrUpdateLauncher(Session.UpgradeResponse.ResponseData.ParallelsRdpWin);
                }
                else if ((m_currentRequest != null) && (m_currentRequest.GetType() == typeof(JsonRemoteDesktopRdpLaunchRequest)))
                {
                    // For Remote Desktop, the upgrading or installing text is shown only when an
                    // update is needed or the client is missing. Otherwise the status is left
                    // unchanged, and InstallOrUpdateLauncher is called in every case.
                    if (this.Services.RemoteDesktopService.IsUpdateNeeded(Session.UpgradeResponse.ResponseData.RemoteDesktopWin))
                      InvokeInGuiThread(this.SetUpgradingRemoteDesktopState);
                    else if (!this.Services.RemoteDesktopService.IsLauncherInstalled())
                      InvokeInGuiThread(this.SetInstallingRemoteDesktopState);
                    this.Services.RemoteDesktopService.InstallOrUpdateLauncher(Session.UpgradeResponse.ResponseData.RemoteDesktopWin);
                }
                else
                {
                    // Reached for a null request, a Citrix request, or a virtual request that is
                    // no longer pending as Cloudpaging.
                    Logger.LogError(this, "Unknown launch request type.");
                    InvokeInGuiThread(this.SetLaunchErrorState);
                }
            }
            else
            {
                // A failed versioning request is shown as an error unless skipLauncherInstaller is
                // set, in which case this handler stays silent.
                if (!e.skipLauncherInstaller)
                { 
                    Logger.LogError(this, "Application launch interrupted.");
                    InvokeInGuiThread(this.SetVersioningDataRequestErrorState);
                }
            }
        }

        private void OnDataRequestWarning(object sender, EventArgs e)
        {
            // A request warning is handled like a failed versioning request and shows the same
            // error state.
            Logger.LogError(this, "Application launch interrupted.");
            InvokeInGuiThread(this.SetVersioningDataRequestErrorState);
        }

        private void OnValidationConfigurationAquired(object sender, ValidationConfigurationAquiredEventArgs e)
        {
            Logger.LogInformation(this, "Validation configuration successfully aquired");
            // Resumes the validation with the fetched configuration, whose executable list becomes
            // m_fullpathExes.
            GatherValidationData(e.ValidationConfigurationReponse);
        }

        private void OnValidationConfigurationRequestError(object sender, EventArgs e)
        {
            Logger.LogError(this, "Error occured requesting validation configuration");
            // No data is gathered here. The failure goes to the verification service as a
            // validation error, together with the return URL stored by OnValidateRequestReceived.
            Services.VerificationService.PrepareValidationError(new Exception("Error occured requesting validation configuration"), m_returnUrl);
        }

        private void OnPortAssignmentFailed(object sender, EventArgs e)
        {
            // A failed port assignment raises the mediator's update alert and shows the port
            // assignment error layout.
            this.InvokeInGuiThread(this.Mediator.AlertUpdateApplication);
            this.InvokeInGuiThread(this.SetPortAssignmentErrorState);
        }

        #endregion

        #region ====================DETERMINE CITRIX BROKER AND GET XML FILES ==========
        private Boolean WaitForCitrixAuth()
        {
            string value;

            try
            {
                value = RegistryReader.ReadFromRegistry(RegistryConstants.ElmerixRegistryRoot, RegistryConstants.CitrixWaitForCitrixAuth);
                if (!String.IsNullOrEmpty(value))
                {
                    value = value.ToLower();
                    if (value.Equals("0"))
                    {
                        Logger.LogInformation(this, "Wait for Citrix authorization is disabled in S2 registry.");
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogWarning(this, "WaitForCitrixAuth value from S2 registry can not be read. Presuming WaitForCitrixAuth=true (1). Exception message: " + ex.Message);
            }
            return true;
        }

        /// <summary>
        /// Returns false when the registry flag disables Citrix or no Citrix version value can be
        /// read. A failure reading the flag counts as not disabled, and a failure reading the
        /// version counts as not installed.
        /// </summary>
        private bool CitrixClientActive()
        {
            string value;
            // Check if we want to ignore Citrix
            try
            {
                value = RegistryReader.ReadFromRegistry(RegistryConstants.ElmerixRegistryRoot, RegistryConstants.IgnoreCitrix);
                if (!String.IsNullOrEmpty(value))
                {
                    value = value.ToLower();
                    // Only the value "1" disables Citrix. Any other value, or no value, lets the
                    // version check run.
                    if (value.Equals("1"))
                    {
                        Logger.LogInformation(this, "Citrix apps validation disabled in registry.");
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogWarning(this, "Ignore Citrix value from S2 registry can not be read. Presuming IgnoreCitrix=false. Exception message: " + ex.Message);
            }

            // Firstly Citrix client must be installed. Check for registry key for Citrix client.
            value = null;
            try
            {
                value = RegistryReader.ReadFromRegistry(RegistryConstants.CitrixRegistryRootDazzle, RegistryConstants.CitrixVersion);
            }
            catch (Exception ex) 
            {
                Logger.LogWarning(this, "Citrix registry can not be read. Error: " + ex.Message);
            }

            // Citrix counts as installed exactly when the version read returned a non-null value.
            if (value == null)
            {
                Logger.LogInformation(this, "Citrix Receiver is not installed.");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Read timeout value from system registry which says how long wait for at most until Citrix updates its XMLs.
        /// </summary>
        /// <returns>[int] Seconds read from the registry, or the default of 30 if the value is missing, not a number or negative.</returns>
        private int CitrixAppRefreshTimeout()
        {
            // Starts at -1. If the registry read throws, -1 is kept and the negative check turns
            // it into 30. "45" gives 45, "abc" or a missing value gives 30, and "-5" gives 30. "0"
            // stays 0, so GetCitrixData stops waiting after its first check.
            int citrixAppRefreshTimeout = -1;
            try
            {
                if (!int.TryParse(RegistryReader.ReadFromRegistry(RegistryConstants.ElmerixRegistryRoot, RegistryConstants.CitrixAppRefreshTimeout), out citrixAppRefreshTimeout))
                {
                    citrixAppRefreshTimeout = 30;
                }
            }
            catch (Exception ex)
            {
                Logger.LogWarning(this, "Citrix App refresh timeout exception, default will be set. Exception: " + ex.Message);
            }
            if (citrixAppRefreshTimeout < 0)
            {
                citrixAppRefreshTimeout = 30;
            }
            Logger.LogInformation(this, "Citrix App refresh timeout is: " + citrixAppRefreshTimeout.ToString());
            return citrixAppRefreshTimeout;
        }

        /// <summary>
        /// Returns true when any running process named SelfService.exe belongs to the current
        /// Windows user. Any exception, including a process that ended between the query and the
        /// lookup, is logged and gives false.
        /// </summary>
        private bool CurrentUserSelfServiceInstances()
        {
            try
            {
                string currentName = null;
                currentName = System.Security.Principal.WindowsIdentity.GetCurrent().Name;

                ManagementObjectSearcher searcher = null;
                // WMI matches Name exactly, so only processes with exactly this image name are
                // found.
                string selfServiceWmiQuery = "Select * from Win32_Process where Name='SelfService.exe'";
                searcher = new ManagementObjectSearcher(selfServiceWmiQuery);

                ManagementObjectCollection processList = searcher.Get();

                if (processList.Count == 0)
                {
                    return false;
                }
                else
                {
                    // For each instance of the SelfService process, check whether it is owned by the current user.
                    foreach (ManagementObject item in processList)
                    {
                        // GetProcessById throws if the process has already exited. The outer catch
                        // then returns false, the same as finding no instance.
                        Process proc = Process.GetProcessById(Convert.ToInt32(item["ProcessId"]));
                        object[] ownerInfo = new object[2];
                        // InvokeMethod fills this array with GetOwner's output parameters: the
                        // user name at index 0 and the domain at index 1.
                        item.InvokeMethod("GetOwner", ownerInfo);
                        string ownerName = (string)ownerInfo[0];
                        string ownerDomain = (string)ownerInfo[1];
                        if (!string.IsNullOrEmpty(ownerDomain))
                        {
                            ownerName = string.Format("{0}\\{1}", ownerDomain, ownerName);
                        }
                        if (string.CompareOrdinal(ownerName, currentName) == 0)
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogWarning(this, "Can't get list of SelfService proccesses: " + e.Message);
            }
            return false;
        }
        /// <summary>
        /// Starts the launcher with the init and poll arguments. It waits until no launcher process
        /// of this user remains or the timeout passes. It then reads each tracked site's cache XML
        /// into the available resources and launch line dictionaries. Both dictionaries must
        /// already exist, because GatherValidationData creates them before calling this.
        /// </summary>
        private void GetCitrixData()
        {
            String applicationList = "";
            int citrixAppRefreshTimeout = CitrixAppRefreshTimeout();

            this.InvokeInGuiThread(this.SetCitrixReadingInformationState);

            System.Diagnostics.Stopwatch refreshTimeout = new System.Diagnostics.Stopwatch();
            refreshTimeout.Start();

            Logger.LogInformation(this, "Starting " + m_selfServiceLauncher);
            bool processStarted = false;
            using Process oProcess = new Process();
            oProcess.StartInfo.FileName = m_selfServiceLauncher;
            oProcess.StartInfo.Arguments = "-init -poll -exit";  // -exit is redundant in this case

            try
            {
                if (oProcess.Start())
                {
                    Logger.LogInformation(this, "Process " + m_selfServiceLauncher + " started.");
                    processStarted = true;
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(this, "Error launching prrocess " + m_selfServiceLauncher + ". Exception: " + ex.Message);
            }

            // Wait for self service processes to exit properly
            if (processStarted)
            {

                bool selfServiceExit = false;
                // Calling Start on a running Stopwatch has no effect, so the elapsed time still
                // counts from before the process was started.
                refreshTimeout.Start();
                // Checks in a tight loop with no pause, running a WMI query each round. It ends
                // when no launcher process of the current user is left, whichever instance that
                // was, or after the timeout. A timeout of 30 stops it past 30000 ms.
                while (!selfServiceExit)
                {
                    // Refresh only discards this Process object's cached data. Exit is detected
                    // through the WMI query instead.
                    oProcess.Refresh();

                    // Detect whether a SelfService.exe process is still running for the current user.
                    if (CurrentUserSelfServiceInstances() == false)
                    {
                        Logger.LogInformation(this, "Detected exit of SelfService process");
                        selfServiceExit = true;
                    }

                    if (refreshTimeout.ElapsedMilliseconds > (citrixAppRefreshTimeout * 1000))
                    {
                        Logger.LogInformation(this, "Timeout waiting for SelfService process to exit");
                        selfServiceExit = true;
                    }
                }

                // Read Resources XML to get available resources. This is the most precise way.
                String resourceFilePath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Citrix\\SelfService";
                Logger.LogInformation(this, "Getting local Citrix cache files from  " + resourceFilePath);

                foreach (KeyValuePair<string, CitrixServersIDStruct> oCitrixServerID in m_citrixServersWeCareAboutDict)
                {
                    string serverFilePath = Path.Combine(resourceFilePath, oCitrixServerID.Value.serverID + "_Cache.xml");
                    Logger.LogInformation(this, "local Citrix cache: " + serverFilePath);

                    Boolean hasExceptionLoadingXML = false;
                    bool opResult = false;
                    string lastException = "";
                    // Tries to read the file up to 20 times, sleeping 100 ms after each failure,
                    // so it gives up after about two seconds. This covers a file that is briefly
                    // unreadable while the launcher is still writing it.
                    for (int i = 0; i < 20; i++)
                    {
                        hasExceptionLoadingXML = false;
                        try
                        {
                            applicationList = File.ReadAllText(serverFilePath);
                            opResult = true;
                        }
                        catch (Exception ex)
                        {
                            hasExceptionLoadingXML = true;
                            System.Threading.Thread.Sleep(100);
                            lastException = ex.Message;
                        }
                        if (opResult)
                        {
                            break;
                        }
                    }
                    if (hasExceptionLoadingXML)
                    {
                        Logger.LogWarning(this, "Opening Citrix XML file exception:" + lastException);
                    }
                    // Empty content is skipped without parsing.
                    if (!applicationList.Equals(""))
                    {
                        // Now parse what we've found
                        List<string> citrixValidApps = new List<string>();
                        Logger.LogInformation(this, "Parsing Citrix XML file");
                        XmlDocument appXML = new XmlDocument();
                        hasExceptionLoadingXML = false;
                        try
                        {
                            appXML.LoadXml(applicationList);
                        }
                        catch (Exception e)
                        {
                            Logger.LogError(this, "Loading Citrix XML file exception:" + e.Message);
                            hasExceptionLoadingXML = true;
                        }

                        if (!hasExceptionLoadingXML)
                        {
                            // Selects resource elements under a root element named resources. Each
                            // needs FriendlyName and LaunchCommandLine children. If either is
                            // missing, its text stays empty and the resource is skipped, because
                            // SelectSingleNode returns null and the exception is caught.
                            XmlNodeList rdpList = appXML.SelectNodes("resources/resource");
                            foreach (XmlNode rdpNode in rdpList)
                            {
                                {
                                    String rdpName = "";
                                    String rdpLaunchLine = "";
                                    try
                                    {
                                        rdpName = rdpNode.SelectSingleNode("FriendlyName").InnerText;
                                        rdpLaunchLine = rdpNode.SelectSingleNode("LaunchCommandLine").InnerText;
                                    }
                                    catch (Exception e)
                                    {
                                        Logger.LogError(this, "XML parse error. No Citirix resource found: " + e.Message);
                                    }

                                    if ((rdpName.Length > 0) && (rdpLaunchLine.Length > 0))
                                    {
                                        // The key format must match the lookup in the Citrix
                                        // "launch" method. If a friendly name repeats on the same
                                        // host, the first launch line is kept and later ones are
                                        // only logged.
                                        if (!m_citrixCommandLaunchLines.ContainsKey(oCitrixServerID.Key + rdpName))
                                        {
                                            citrixValidApps.Add(rdpName);
                                            m_citrixCommandLaunchLines.Add((oCitrixServerID.Key + rdpName), rdpLaunchLine);
                                        }
                                        else
                                        {
                                            Logger.LogWarning(this, "Citirix resource found at server: " + oCitrixServerID.Key + " with friendly name " + rdpName + " has already been added. Skip adding the same resource. For the record, " + rdpName + " resource has associated launch command line as follow: " + rdpLaunchLine);
                                        }
                                    }
                                }
                            }
                            if (citrixValidApps.Count > 0)
                            {
                                // A site contributes resources only if at least one entry parsed.
                                // If the same host were seen twice, its first list would be kept.
                                if (!m_citrixAvailableResourcesDict.ContainsKey(oCitrixServerID.Key))
                                {
                                    m_citrixAvailableResourcesDict.Add(oCitrixServerID.Key, citrixValidApps.ToArray());
                                }
                                else
                                {
                                    Logger.LogWarning(this, "Available resources at Citrix server: " + oCitrixServerID.Key + " has already been added. Skip adding resources.");
                                }
                            }
                            else
                            {
                                Logger.LogError(this, "XML parse error. Not a sinlge resource in all XML nodes found. Number of nodes: " + rdpList.Count.ToString());
                            }
                        }
                    }
                }
                // With no resources at all, the dictionary stays empty rather than null. It is
                // still saved and sent with validation.
                if (m_citrixAvailableResourcesDict.Count == 0)
                {
                    Logger.LogWarning(this, "Citrix XML Parsed. No Citrix resource available!");
                }
            }
        }
        private void KillAuthManSvr()
        {
            Logger.LogInformation(this, "Shutting down all AuthManSvr processes.");
            bool succeeded = false;
            try
            {
                using (BrataNo.Core.WinService.AAWinService winService = new BrataNo.Core.WinService.AAWinService())
                {
                    succeeded = winService.KillAllAuthManSvr();
                }
            }
            catch (Exception e)
            {
                Logger.LogError(this, "Please make sure you've instaled the latest version of JallaTiaService. Error communictaing with service: " + e.Message);
            }


            if (succeeded)
            {
                Logger.LogInformation(this, "Shutting down all AuthManSvr processes successfully.");
            }
            else
            {
                Logger.LogWarning(this, "Error killing all AuthManSvr processes");
            }
        }
        /// <summary>
        /// Asks the Windows service to set up the Citrix registry values. A failure or exception is
        /// only logged, and GetCitrixData still runs afterwards.
        /// </summary>
        private void WriteDownCitrixRegistryKeys()
        {
            Logger.LogInformation(this, "Writting Citrix registry...");
            bool succeeded = false;
            try
            {
                using (BrataNo.Core.WinService.AAWinService winService = new BrataNo.Core.WinService.AAWinService())
                {
                    succeeded = winService.SetUpCitrixRegistry();
                }
            }
            catch (Exception e)
            {
                Logger.LogError(this, "Please make sure you've instaled the latest version of JallaTiaService. Error communictaing with service: " + e.Message);
            }

            if (succeeded)
            {
                Logger.LogInformation(this, "Citrix registry data written successfully.");
            }
            else
            {
                Logger.LogWarning(this, "Error writting Citrix registry data");
            }

        }
        /// <summary>
        /// Rebuilds the tracked site list from the current user's registry and returns true when at
        /// least one site qualifies. An exception during the scan is logged and gives false, even
        /// if some sites were added before it.
        /// </summary>
        private bool GetCitrixServers()
        {
            bool logInCitrixServer = false;
            m_citrixServersWeCareAboutDict = new Dictionary<string, CitrixServersIDStruct>();

            // This code checks if the Citrix site is valid.
            // All sites are in registry, but some of these might not be valid because the user is not logged in for instance.
            try
            {
                string[] allCitrixServers = RegistryReader.GetAllCurrentUserSubkeys(RegistryConstants.CitrixAllServers);
                GetCitrixServersWeCareAbout(allCitrixServers);
                Logger.LogInformation(this, "Number of valid Citrix sites configured: " + m_citrixServersWeCareAboutDict.Count.ToString());
                foreach (KeyValuePair<string, CitrixServersIDStruct> citrixSite in m_citrixServersWeCareAboutDict)
                {
                    logInCitrixServer = true;
                    Logger.LogInformation(this, "   Citrix site: " + citrixSite.Key);
                }
            }
            catch (Exception ex)
            {
                Logger.LogWarning(this, "Error gathering available Citrix servers: " + ex.Message);
            }
            return logInCitrixServer;
        }

        /// <summary>
        /// Reads each site subkey and keeps those with all four service URLs, one per session URL
        /// host. When two subkeys share a host, the one with the later readable refresh time is
        /// kept.
        /// </summary>
        private void GetCitrixServersWeCareAbout(string[] allCitrixServers)
        {
            foreach (string citrixServerRegistry in allCitrixServers)
            {
                string msSessionUrl = RegistryReader.ReadFromRegistry(RegistryConstants.CitrixAllServers + "\\" + citrixServerRegistry, RegistryConstants.CitrixServerSessionUrl);
                string msResourcesUrl = RegistryReader.ReadFromRegistry(RegistryConstants.CitrixAllServers + "\\" + citrixServerRegistry, RegistryConstants.CitrixServerResourcesUrl);
                string msTokenServiceUrl = RegistryReader.ReadFromRegistry(RegistryConstants.CitrixAllServers + "\\" + citrixServerRegistry, RegistryConstants.CitrixServerTokenServiceUrl);
                string msTokenValidationUrl = RegistryReader.ReadFromRegistry(RegistryConstants.CitrixAllServers + "\\" + citrixServerRegistry, RegistryConstants.CitrixServerTokenValidationUrl);
                string msLastRefreshTime = RegistryReader.ReadFromRegistry(RegistryConstants.CitrixAllServers + "\\" + citrixServerRegistry, RegistryConstants.CitrixServerLastRefreshTime);

                // All four URLs must be present. The refresh time is optional and matters only
                // when resolving duplicate hosts.
                if (msSessionUrl != null && msResourcesUrl != null && msTokenServiceUrl != null && msTokenValidationUrl != null)
                {
                    // new Uri throws on a relative or malformed session URL. The exception ends
                    // the whole scan in GetCitrixServers, which then returns false.
                    Uri sessionUrl = new Uri(msSessionUrl);
                    string host = sessionUrl.Host;
                    // Ignore all repeating hosts
                    if (m_citrixServersWeCareAboutDict.ContainsKey(host))
                    {
                        var citrixSiteFoundAlready = m_citrixServersWeCareAboutDict[host];
                        // A site without a readable last refresh time counts as never refreshed.
                        DateTime lastRefTimeAlreadyAdded;
                        // If the stored time cannot be parsed, TryParse leaves DateTime.MinValue,
                        // so any parsable new time replaces that entry.
                        DateTime.TryParse(citrixSiteFoundAlready.lastRefreshTime, System.Globalization.CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.None, out lastRefTimeAlreadyAdded);
                        DateTime lastRefTime;
                        // A later subkey wins only if its time parses in the current culture and
                        // is strictly later. An equal or unparsable time keeps the entry already
                        // stored.
                        if (DateTime.TryParse(msLastRefreshTime, System.Globalization.CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.None, out lastRefTime) && lastRefTime > lastRefTimeAlreadyAdded)
                        {
                            CitrixServersIDStruct citrixSiteToAdd;
                            citrixSiteToAdd.serverID = citrixServerRegistry;
                            citrixSiteToAdd.lastRefreshTime = msLastRefreshTime;
                            m_citrixServersWeCareAboutDict[host] = citrixSiteToAdd;
                        }
                    }
                    else
                    {
                        CitrixServersIDStruct citrixSiteToAdd;
                        citrixSiteToAdd.serverID = citrixServerRegistry;
                        citrixSiteToAdd.lastRefreshTime = msLastRefreshTime;
                        m_citrixServersWeCareAboutDict.Add(host, citrixSiteToAdd);
                    }

                }
            }
        }

        #endregion

        #region ==================== HELPER METHODS FOR STATE / DATA ====================

        /// <summary>
        /// Sets the state to Launcher updated.
        /// </summary>
        private void SetLauncherUpdatedState()
        {
            // Shows the same 20 and device-info text as SetGatheringDeviceInfoState after a
            // launcher update, and clears the additional text left by the installing state.
            this.ProgressValue = 20;
            this.AdditionalInformationText = string.Empty;
            this.ValidationStatusText = Session.Language.GatheringDeviceInfo;
        }

        /// <summary>
        /// Sets the state to retrieve message request received.
        /// </summary>
        private void SetRetrieveMessageRequestReceivedState()
        {
            // Reuses the launch-received layout and then replaces its status text. The mediator
            // alert is called directly because this method itself runs through InvokeInGuiThread.
            this.SetLaunchRequestReceivedState();
            this.ValidationStatusText = Session.Language.RetrieveMessageRequestReceived;
            this.Mediator.AlertLaunchRequestReceived();
        }

        /// <summary>
        /// Sets the state to launch request received.
        /// </summary>
        private void SetLaunchRequestReceivedState()
        {
            // Every new launch starts from 0 in progress mode, clearing an error layout left by an
            // earlier request.
            this.SetValidationViewProgressState();
            this.ProgressValue = 0;
            this.MainStateText = Session.Language.LaunchingApplicationMainState;
            this.ValidationStatusText = Session.Language.LaunchRequestReceived;
        }

        private void SetInstallingLauncherState()
        {
            this.SetValidationViewProgressState();
            // All install and upgrade states share 10 and the patience hint, and differ only in
            // the status text.
            this.ProgressValue = 10;
            this.AdditionalInformationText = Session.Language.LaunchBePatient;
            this.ValidationStatusText = Session.Language.LauncherInstallation;
        }

        private void SetInstallingVmwareState()
        {
            this.SetValidationViewProgressState();
            this.ProgressValue = 10;
            this.AdditionalInformationText = Session.Language.LaunchBePatient;
            this.ValidationStatusText = Session.Language.InitializationVmwareInstalling;
        }

        private void SetInstallingParallelsState()
        {
            this.SetValidationViewProgressState();
            this.ProgressValue = 10;
            this.AdditionalInformationText = Session.Language.LaunchBePatient;
            this.ValidationStatusText = Session.Language.InitializationParallelsInstalling;
        }

        private void SetUpgradingParallelsState()
        {
            this.SetValidationViewProgressState();
            this.ProgressValue = 10;
            this.AdditionalInformationText = Session.Language.LaunchBePatient;
            this.ValidationStatusText = Session.Language.InitializationParallelsUpgrading;
        }

        private void SetInstallingRemoteDesktopState()
        {
            this.SetValidationViewProgressState();
            this.ProgressValue = 10;
            this.AdditionalInformationText = Session.Language.LaunchBePatient;
            this.ValidationStatusText = Session.Language.InitializationRemoteDesktopInstalling;
        }

        private void SetUpgradingRemoteDesktopState()
        {
            this.SetValidationViewProgressState();
            this.ProgressValue = 10;
            this.AdditionalInformationText = Session.Language.LaunchBePatient;
            this.ValidationStatusText = Session.Language.InitializationRemoteDesktopUpgrading;
        }

        private void SetLauncherNeedsRestartState()
        {
            // Switches to user-input mode with only the restart button, since the launch cannot
            // continue until Windows restarts.
            this.SetValidationViewUserInputState();
            this.ProgressValue = 100;
            this.AdditionalInformationText = Session.Language.RestartRequiredOnLaunchAdditionalInformation;
            this.ValidationStatusText = Session.Language.RestartRequired;
            this.IsRestartWindowsButtonVisible = true;
            this.IsUpdateButtonVisible = false;
            this.IsProgressBarVisible = false;
            this.RestartWindowsButtonText = Session.Language.RestartWindowsButton;
        }

        /// <summary>
        /// Sets the state to gathering device info.
        /// </summary>
        private void SetGatheringDeviceInfoState()
        {
            // Does not switch the view mode, so it relies on an earlier progress state such as
            // SetLaunchRequestReceivedState.
            this.ProgressValue = 20;
            this.AdditionalInformationText = string.Empty;
            this.ValidationStatusText = Session.Language.GatheringDeviceInfo;
        }

        /// <summary>
        /// Sets the state to prepare SCCM launch.
        /// </summary>
        private void SetPreparingSccmLaunchState()
        {
            this.ProgressValue = 20;
            this.ValidationStatusText = Session.Language.PreparingSccmLaunch;
        }

        /// <summary>
        /// Sets the state to device info gathered.
        /// </summary>
        private void SetDeviceInfoGatheredState()
        {
            this.ProgressValue = 30;
            this.ValidationStatusText = Session.Language.DeviceInfoGathered;
        }

        /// <summary>
        /// Sets the state to launching dependencies.
        /// </summary>
        private void SetLaunchingDependenciesState()
        {
            this.ProgressValue = 40;
            this.ValidationStatusText = Session.Language.LaunchingDependency;
        }

        /// <summary>
        /// Sets the state to downloading token file.
        /// </summary>
        private void SetDownloadingTokenFileState()
        {
            this.ProgressValue = 70;
            this.ValidationStatusText = Session.Language.ExecutingLaunchRequest;
        }

        /// <summary>
        /// Sets the state to token file downloaded.
        /// </summary>
        private void SetTokenFileDownloadedState()
        {
            this.ProgressValue = 80;
            this.ValidationStatusText = Session.Language.TokenFileDownloaded;
        }

        /// <summary>
        /// Sets the state to launching Sccm application.
        /// </summary>
        private void SetLaunchingSccmApplicationState()
        {
            this.ProgressValue = 80;
            this.ValidationStatusText = Session.Language.LaunchingApplication;
        }

        /// <summary>
        /// Sets the state to launching the main application.
        /// </summary>
        private void SetLaunchingMainApplicationState()
        {
            this.ProgressValue = 90;
            this.ValidationStatusText = Session.Language.LaunchingApplication;
        }

        /// <summary>
        /// Sets the state to launch error.
        /// </summary>
        private void SetLaunchErrorState()
        {
            // The error layouts share this pattern: error mode, a full bar that is then hidden,
            // and only the close button visible. Visibility of the other buttons is cleared
            // explicitly.
            this.SetValidationViewErrorState();
            this.ProgressValue = 100;
            this.MainStateText = Session.Language.LaunchErrorMainState;
            this.AdditionalInformationText = Session.Language.LaunchAdditionalInformation;
            this.ContactSupportText = Session.Language.ContactSupportRequired;
            this.ValidationStatusText = Session.Language.LaunchError;
            this.IsCloseButtonVisible = true;
            this.IsUpdateButtonVisible = false;
            this.IsProgressBarVisible = false;
            this.IsRestartWindowsButtonVisible = false;
            this.CloseButtonText = Session.Language.CloseButton;
        }

        /// <summary>
        /// Sets the state to citrix waiting.
        /// </summary>
        private void SetCitrixWaitingState()
        {
            this.ValidationStatusText = Session.Language.SetCitrixWaitingState; 
        }

        /// <summary>
        /// Sets the state to Citrix reading information.
        /// </summary>
        private void SetCitrixReadingInformationState()
        {
            SetValidationViewProgressState();
            this.ValidationStatusText = Session.Language.ReadingInfoFromCitrix;
        }
        /// <summary>
        /// Sets the state to validation request received.
        /// </summary>
        private void SetValidationRequestReceivedState()
        {
            this.SetValidationViewProgressState();
            this.MainStateText = Session.Language.ValidatingSessionMainState;
            this.ProgressValue = 0;
            this.ValidationStatusText = Session.Language.ValidationRequestReceived;
        }

        /// <summary>
        /// Sets the state to validating session.
        /// </summary>
        private void SetValidatingSessionState()
        {
            this.ProgressValue = 20;
            this.ValidationStatusText = Session.Language.ValidatingSession;
        }

        /// <summary>
        /// Sets the state to session validated.
        /// </summary>
        private void SetSessionValidatedState()
        {
            this.ProgressValue = 50;
            this.ValidationStatusText = Session.Language.SessionValidated;
        }

        /// <summary>
        /// Sets the state to sending validation data.
        /// </summary>
        private void SetSendingValidationDataState()
        {
            this.ProgressValue = 70;
            this.ValidationStatusText = Session.Language.SendingValidationData;
        }

        /// <summary>
        /// Sets the state to validation data sent.
        /// </summary>
        private void SetValidationDataSentState()
        {
            this.ProgressValue = 100;
            this.ValidationStatusText = Session.Language.ValidationDataSent;
        }

        /// <summary>
        /// Sets the state to validation error.
        /// </summary>
        private void SetValidationErrorState()
        {
            this.SetValidationViewErrorState();
            this.ProgressValue = 100;
            this.ValidationStatusText = Session.Language.ValidationError;
            this.MainStateText = Session.Language.ValidationErrorMainState;
            this.AdditionalInformationText = Session.Language.ValidationAdditionalInformation;
            this.ContactSupportText = Session.Language.ContactSupportRequired;
            this.IsCloseButtonVisible = true;
            this.IsUpdateButtonVisible = false;
            this.IsProgressBarVisible = false;
            this.IsRestartWindowsButtonVisible = false;
            this.CloseButtonText = Session.Language.CloseButton;
        }

        private void SetPortAssignmentErrorState()
        {
            this.SetValidationViewErrorState();
            this.ProgressValue = 100;
            this.MainStateText = Session.Language.PortAssignmentErrorMainState;
            this.AdditionalInformationText = Session.Language.PortAssignmentAdditionalInformation;
            this.ContactSupportText = Session.Language.ContactSupportRequired;
            this.IsCloseButtonVisible = true;
            this.IsUpdateButtonVisible = false;
            this.IsProgressBarVisible = false;
            this.IsRestartWindowsButtonVisible = false;
            this.CloseButtonText = Session.Language.CloseButton;
        }

        private void SetSccmFoundApplication(String param)
        {
            this.ValidationStatusText = param;
        }

        /// <summary>
        /// Sets the state to data request error.
        /// </summary>
        private void SetDataRequestErrorState()
        {
            this.SetValidationViewErrorState();
            this.ProgressValue = 100;
            this.AdditionalInformationText = string.Empty;
            this.ValidationStatusText = Session.Language.DataRequestError;
            this.AdditionalInformationText = Session.Language.LaunchAdditionalInformation;
            this.ContactSupportText = Session.Language.ContactSupportRequired;
            this.IsCloseButtonVisible = true;
            this.IsUpdateButtonVisible = false;
            this.IsProgressBarVisible = false;
            this.IsRestartWindowsButtonVisible = false;
            this.CloseButtonText = Session.Language.CloseButton;
        }

        private void SetVersioningDataRequestErrorState()
        {
            this.SetValidationViewErrorState();
            this.ProgressValue = 100;
            this.AdditionalInformationText = string.Empty;
            this.ValidationStatusText = Session.Language.VersioningDataRequestError;
            this.AdditionalInformationText = Session.Language.LaunchAdditionalInformation;
            this.ContactSupportText = Session.Language.ContactSupportRequired;
            this.IsCloseButtonVisible = true;
            this.IsUpdateButtonVisible = false;
            this.IsProgressBarVisible = false;
            this.IsRestartWindowsButtonVisible = false;
            this.CloseButtonText = Session.Language.CloseButton;
        }

        /// <summary>
        /// Sets the state to manual update.
        /// </summary>
        private void SetManualUpdateState()
        {
            // Shows the update button and hides the close button, and uses user-input mode rather
            // than error mode.
            this.MainStateText = Session.Language.UpdateRequired;
            this.AdditionalInformationText = Session.Language.UpdateNowRequest;
            this.ValidationStatusText = Session.Language.ContactSupportRequired;
            this.SetValidationViewUserInputState();
            this.IsCloseButtonVisible = false;
            this.IsUpdateButtonVisible = true;
            this.IsProgressBarVisible = false;
            this.IsRestartWindowsButtonVisible = false;
            this.LaterButtonText = Session.Language.LaterButton;
            this.UpdateButtonText = Session.Language.UpdateNowButton;
        }

        private void SetVmwareRetrievingMessageState()
        {
            this.ProgressValue = 20;
            this.ValidationStatusText = Session.Language.LaunchVmwarePreparingLaunch;
        }


        private void SetRemoteDesktopInstallationProgressState()
        {
            // Adds to the current value, so starting from the 10 set by the installing state,
            // three progress events give 70. SetLaunchProgressState then switches to progress
            // mode, and the status text is replaced afterwards.
            this.ProgressValue += 20;
            SetLaunchProgressState();
            this.ValidationStatusText = Session.Language.InitializationRemoteDesktopInstalling;
        }

        private void SetRemoteDesktopRdpFileDownloadState()
        {
            // Sets 80 first, then SetLaunchProgressState switches the mode and sets a generic
            // text, which the next line overwrites. The text must be set last.
            this.ProgressValue = 80;
            SetLaunchProgressState();
            this.ValidationStatusText = Session.Language.RemoteDesktopRDPFileDownloaded;
        }

        /// <summary>
        /// Resets the bar to 10 and the main text, so installation progress events add to 10 and
        /// not to an older value.
        /// </summary>
        private void SetRemoteDesktopInstallingOrUpdating()
        {
            this.SetValidationViewProgressState();
            this.ProgressValue = 10;
            this.MainStateText = Session.Language.LaunchingApplicationMainState;
            this.ValidationStatusText = Session.Language.LaunchRequestReceived;
        }

        private void SetRemoteDesktopInstallationErrorState()
        {
            // Applies the full launch error layout first so that only the status text differs from
            // it.
            this.SetLaunchErrorState();
            this.ValidationStatusText = Session.Language.InitializationRemoteDesktopError;
        }


        /// <summary>
        /// Sets the state to launch progress.
        /// </summary>
        private void SetLaunchProgressState()
        {
            // Changes the mode and text only. ProgressValue keeps whatever the caller set.
            this.SetValidationViewProgressState();
            this.ValidationStatusText = Session.Language.LaunchingApplication;
        }

        /// <summary>
        /// Sets the validation view state to progress.
        /// </summary>
        private void SetValidationViewProgressState()
        {
            // These helpers are the only writers of the two mode flags.
            this.IsValidationViewErrorState = false;
            this.IsValidationViewProgressState = true;
        }

        /// <summary>
        /// Sets the validation view state to user input.
        /// </summary>
        private void SetValidationViewUserInputState()
        {
            this.IsValidationViewErrorState = false;
            this.IsValidationViewProgressState = false;
        }

        /// <summary>
        /// Sets the validation view stat to error.
        /// </summary>
        private void SetValidationViewErrorState()
        {
            this.IsValidationViewErrorState = true;
            this.IsValidationViewProgressState = false;
        }

        #endregion

        /// <summary>
        /// The wrappers call GetValue and SetValue, which a WPF DependencyObject allows only on its
        /// owning thread. That is why service event handlers change state through
        /// InvokeInGuiThread.
        /// </summary>
        public int ProgressValue
        {
            get { return (int)this.GetValue(ProgressValueProperty); }
            set { this.SetValue(ProgressValueProperty, value); }
        }

        public string ValidationStatusText
        {
            get { return (string)this.GetValue(ValidationStatusTextProperty); }
            set { this.SetValue(ValidationStatusTextProperty, value); }
        }

        public bool IsCloseButtonVisible
        {
            get { return (bool)this.GetValue(IsCloseButtonVisibleProperty); }
            set { this.SetValue(IsCloseButtonVisibleProperty, value); }
        }

        public bool IsRestartWindowsButtonVisible
        {
            get { return (bool)this.GetValue(IsRestartWindowsButtonVisibleProperty); }
            set { this.SetValue(IsRestartWindowsButtonVisibleProperty, value); }
        }

        public bool IsUpdateButtonVisible
        {
            get { return (bool)this.GetValue(IsUpdateButtonVisibleProperty); }
            set { this.SetValue(IsUpdateButtonVisibleProperty, value); }
        }

        public bool IsProgressBarVisible
        {
            get { return (bool)this.GetValue(IsProgressBarVisibleProperty); }
            set { this.SetValue(IsProgressBarVisibleProperty, value); }
        }

        public string LaterButtonText
        {
            get { return (string)this.GetValue(LaterButtonTextProperty); }
            set { this.SetValue(LaterButtonTextProperty, value); }
        }

        public string UpdateButtonText
        {
            get { return (string)this.GetValue(UpdateButtonTextProperty); }
            set { this.SetValue(UpdateButtonTextProperty, value); }
        }

        public string CloseButtonText
        {
            get { return (string)this.GetValue(CloseButtonTextProperty); }
            set { this.SetValue(CloseButtonTextProperty, value); }
        }

        public string RestartWindowsButtonText
        {
            get { return (string)this.GetValue(RestartWindowsButtonTextProperty); }
            set { this.SetValue(RestartWindowsButtonTextProperty, value); }
        }

        public bool IsValidationViewProgressState
        {
            get { return (bool)this.GetValue(IsValidationViewProgressStateProperty); }
            set { this.SetValue(IsValidationViewProgressStateProperty, value); }
        }

        public bool IsValidationViewErrorState
        {
            get { return (bool)this.GetValue(IsValidationViewErrorStateProperty); }
            set { this.SetValue(IsValidationViewErrorStateProperty, value); }
        }

        public string MainStateText
        {
            get { return (string)this.GetValue(MainStateTextProperty); }
            set { this.SetValue(MainStateTextProperty, value); }
        }

        public string AdditionalInformationText
        {
            get { return (string)this.GetValue(AdditionalInformationTextProperty); }
            set { this.SetValue(AdditionalInformationTextProperty, value); }
        }

        public string ContactSupportText
        {
            get { return (string)this.GetValue(ContactSupportTextProperty); }
            set { this.SetValue(ContactSupportTextProperty, value); }
        }

        /// <summary>
        /// The three commands are assigned once in the constructor and never replaced.
        /// </summary>
        public ICommand CloseApplicationCommand { get; private set; }

        public ICommand UpdateApplicationCommand { get; private set; }

        public ICommand RestartWindowsCommand { get; private set; }

        #region Wvd Service
        /// <summary>
        /// Loads the Remote Desktop client's subscription list from the user's local application
        /// data. Any failure, such as a missing file or variable or invalid JSON, logs the stack
        /// trace at information level and returns null.
        /// </summary>
        private List<Subscriptions> LoadWvdSubscriptions()
        {
            List<Subscriptions> subscriptions = null;
            try
            {
                string jsonText = File.ReadAllText(Path.Combine(Environment.GetEnvironmentVariable("localappdata"), "rdclientwpf", "ISubscription.json"));
                // The text is turned into UTF-16 bytes. DataContractJsonSerializer detects that
                // encoding itself when reading the stream.
                MemoryStream market = new MemoryStream(Encoding.Unicode.GetBytes(jsonText));
                subscriptions = (List<Subscriptions>)
                    new DataContractJsonSerializer(typeof(List<Subscriptions>))
                    .ReadObject(market);
            }
            catch (Exception e)
            {
                Logger.LogInformation(this, "Subscriptions Exception: " + e.StackTrace);
            }
            return subscriptions;
        }

        /// <summary>
        /// Flattens the subscriptions into one entry per tenant, each listing that tenant's
        /// resources. Two subscriptions with three tenants and one tenant give four entries. The
        /// constructor sizes are only starting capacities.
        /// </summary>
        private void SetWvdInfo(JsonWvdInfo wvdInfo, List<Subscriptions> subscriptions)
        {
            var jsonWvdSubscriptionsList =
            new List<JsonWvdSubscriptions>(subscriptions.Count);
            foreach (var subscription in subscriptions)
            {
                foreach (var tenant in subscription.TenantCollection)
                {
                    var jsonWvdSubscriptions = new JsonWvdSubscriptions();
                    jsonWvdSubscriptions.DisplayName = tenant.Title;
                    jsonWvdSubscriptions.FeedUrl = subscription.Url;
                    jsonWvdSubscriptions.TenantUrl = tenant.Url;
                    jsonWvdSubscriptions.UserId = subscription.Username;
                    jsonWvdSubscriptions.ClientId = subscription.ClaimsHint;
                    jsonWvdSubscriptions.AvailableResources =
                    new List<JsonWvdAvailableResources>(tenant.RemoteResourceCollections.Count);
                    foreach (var resource in tenant.RemoteResourceCollections)
                    {
                        var jsonWvdAvailableResources = new JsonWvdAvailableResources();
                        jsonWvdAvailableResources.ResourceId = resource.Id;
                        jsonWvdAvailableResources.DisplayName = resource.Title;
                        jsonWvdSubscriptions.AvailableResources.Add(jsonWvdAvailableResources);
                    }
                    jsonWvdSubscriptionsList.Add(jsonWvdSubscriptions);
                }
            }
            wvdInfo.WvdSubscriptions = jsonWvdSubscriptionsList;
        }

        private bool IgnoreWvd()
        {
            bool ignoreWvd = false;

            // The read is not wrapped in a try here. Any non-empty value other than "0" disables
            // WVD, so "1" or "yes" ignore it, while "0" or no value keep it.
            var ignoreWvdValue = RegistryReader.ReadFromRegistry(RegistryConstants.ElmerixRegistryRoot, RegistryConstants.IgnoreWvd);
            if (!String.IsNullOrEmpty(ignoreWvdValue))
            {
                if (!ignoreWvdValue.Equals("0"))
                {
                    ignoreWvd = true;
                }
            }
            return ignoreWvd;
        }
        #endregion WVD Service

    }
}
