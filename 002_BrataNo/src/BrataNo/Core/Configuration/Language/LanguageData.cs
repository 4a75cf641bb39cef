/*
 * Holds the user-facing text strings as public string properties, and Prepare fills all of them
 * from an embedded resource table in the executing assembly. Each lookup uses a key identical to
 * the property name. Prepare first tries one resource base name and, if that table is absent,
 * switches to a second one; every remaining key is then read from whichever manager answered.
 * ConfigurationFactory deserializes this class from a language XML file, calls Prepare and
 * serializes it back, so the text that ends up in memory and on disk is the resource text, not
 * what the file held.
 */
using System.Resources;
using System.Reflection;
using BrataNo.Core.Logger;
using BrataNo.Core.Configuration;

namespace BrataNo.Core.Configuration.Language
{
    /// <summary>
    /// Derives from Configurable so the factory can handle it like the other configuration
    /// sections. Its public read/write string properties are what XmlSerializer reads and writes as
    /// child elements, and a property that is null is left out of the written XML.
    /// </summary>
    public class LanguageData : Configurable
    {
        /// <summary>
        /// XmlSerializer needs this public parameterless constructor to create the instance before
        /// it assigns properties from the file; the factory also calls it directly when no file
        /// could be loaded.
        /// </summary>
        public LanguageData() { }

        /// <summary>
        /// Overwrites all properties unconditionally, so any value deserialized from a language
        /// file beforehand is replaced. The strings come from the resource set for the current UI
        /// culture, with the usual ResourceManager fallback to the neutral resources, so the
        /// resulting language follows the thread's UI culture.
        /// </summary>
        public override void Prepare(ILogger logger)
        {
            // Declared outside the try so that whichever manager succeeds is still in scope for
            // the lookups after the catch.
            ResourceManager resourceManager;
            try
            {
                // Constructing a ResourceManager does not check that the named table exists; a
                // missing table only shows on the first lookup. That is why the CloseButton read
                // sits inside the try, where it serves as the probe for this base name.
                resourceManager = new ResourceManager("BrataNoStartup.Resources.LanguageData", Assembly.GetExecutingAssembly());
                CloseButton = resourceManager.GetString("CloseButton");
            }
            catch (MissingManifestResourceException)
            {
                // Fallback base name in the same assembly. If this table is missing as well, the
                // exception from the CloseButton read here is not caught and leaves Prepare;
                // CreateLanguageData calls Prepare outside its try, so the exception reaches that
                // method's caller.
                resourceManager = new ResourceManager("S2Updater.Resources.LanguageData", Assembly.GetExecutingAssembly());
                CloseButton = resourceManager.GetString("CloseButton");
            }

            // From here on every lookup goes through the manager that answered the probe. For a
            // key absent from an existing table, GetString returns null, so the matching property
            // stays null instead of throwing: a table lacking "LaterButton" leaves LaterButton
            // null while the rest are filled.
            LaterButton = resourceManager.GetString("LaterButton");
            RestartWindowsButton = resourceManager.GetString("RestartWindowsButton");
            UpdateNowButton = resourceManager.GetString("UpdateNowButton");
            UpdateAvailable = resourceManager.GetString("UpdateAvailable");
            UpdateRequired = resourceManager.GetString("UpdateRequired");
            UpdateNowRequest = resourceManager.GetString("UpdateNowRequest");
            WaitForUpdate = resourceManager.GetString("WaitForUpdate");
            // Each line copies the resource whose key equals the property name. Apart from the
            // CloseButton probe, the order of these reads has no effect on the result, since no
            // lookup depends on another.
            CheckingForUpdates = resourceManager.GetString("CheckingForUpdates");
            DownloadingLatestVersion = resourceManager.GetString("DownloadingLatestVersion");
            UnpackingUpdate = resourceManager.GetString("UnpackingUpdate");
            UpdatingApplication = resourceManager.GetString("UpdatingApplication");
            FinalisingUpdate = resourceManager.GetString("FinalisingUpdate");
            // The UpdateRequiredError set follows a pattern also used for validation, launch and
            // hub communication: a short text, a MainState text and an AdditionalInformation text,
            // each read as a separate key.
            UpdateRequiredError = resourceManager.GetString("UpdateRequiredError");
            UpdateRequiredErrorMainState = resourceManager.GetString("UpdateRequiredErrorMainState");
            UpdateRequiredAdditionalInformation = resourceManager.GetString("UpdateRequiredAdditionalInformation");
            // None of these strings is formatted or checked here; each is stored exactly as the
            // resource returns it.
            InvalidUpdateLocation = resourceManager.GetString("InvalidUpdateLocation");
            InvalidUpdateMessageFormat = resourceManager.GetString("InvalidUpdateMessageFormat");
            InvalidDownloadPackageStage = resourceManager.GetString("InvalidDownloadPackageStage");
            InvalidUpdateServerResponse = resourceManager.GetString("InvalidUpdateServerResponse");
            InvalidUpdateRequest = resourceManager.GetString("InvalidUpdateRequest");
            InvalidUpdateResponse = resourceManager.GetString("InvalidUpdateResponse");
            InvalidPackageLocation = resourceManager.GetString("InvalidPackageLocation");
            InvalidVersion = resourceManager.GetString("InvalidVersion");
            PackageLocationAccessDenied = resourceManager.GetString("PackageLocationAccessDenied");
            InvalidPackageFileFormat = resourceManager.GetString("InvalidPackageFileFormat");
            InvalidUpdateProcedure = resourceManager.GetString("InvalidUpdateProcedure");
            InvalidServiceMessage = resourceManager.GetString("InvalidServiceMessage");
            UpdatesApplied = resourceManager.GetString("UpdatesApplied");
            // A new property needs both a matching resource key and a line in this method. Without
            // the line it keeps whatever deserialization gave it; without the key it becomes null.
            ValidationRequestReceived = resourceManager.GetString("ValidationRequestReceived");
            LaunchRequestReceived = resourceManager.GetString("LaunchRequestReceived");
            RetrieveMessageRequestReceived = resourceManager.GetString("RetrieveMessageRequestReceived");
            DeviceInfoGathered = resourceManager.GetString("DeviceInfoGathered");
            LaunchingDependency = resourceManager.GetString("LaunchingDependency");
            TokenFileDownloaded = resourceManager.GetString("TokenFileDownloaded");
            ExecutingLaunchRequest = resourceManager.GetString("ExecutingLaunchRequest");
            LaunchingApplication = resourceManager.GetString("LaunchingApplication");
            ValidatingSession = resourceManager.GetString("ValidatingSession");
            SendingValidationData = resourceManager.GetString("SendingValidationData");
            ValidationDataSent = resourceManager.GetString("ValidationDataSent");
            CheckLauncherInstalled = resourceManager.GetString("CheckLauncherInstalled");
            LauncherInstalled = resourceManager.GetString("LauncherInstalled");
            LauncherInstallationError = resourceManager.GetString("LauncherInstallationError");
            LauncherInstallation = resourceManager.GetString("LauncherInstallation");
            LaunchBePatient = resourceManager.GetString("LaunchBePatient");
            SplashScreenStatus = resourceManager.GetString("SplashScreenStatus");
            SessionValidated = resourceManager.GetString("SessionValidated");
            GatheringDeviceInfo = resourceManager.GetString("GatheringDeviceInfo");
            PreparingSccmLaunch = resourceManager.GetString("PreparingSccmLaunch");
            LaunchError = resourceManager.GetString("LaunchError");
            ValidationError = resourceManager.GetString("ValidationError");
            DataRequestError = resourceManager.GetString("DataRequestError");
            VersioningDataRequestError = resourceManager.GetString("VersioningDataRequestError");
            UpdatingLauncher = resourceManager.GetString("UpdatingLauncher");
            VersioningDataAquired = resourceManager.GetString("VersioningDataAquired");
            LauncherUpdated = resourceManager.GetString("LauncherUpdated");

            // The MainState keys are read in a block of their own, apart from the short texts they
            // pair with, which are read above.
            ValidatingSessionMainState = resourceManager.GetString("ValidatingSessionMainState");
            LaunchingApplicationMainState = resourceManager.GetString("LaunchingApplicationMainState");
            ValidationErrorMainState = resourceManager.GetString("ValidationErrorMainState");
            LaunchErrorMainState = resourceManager.GetString("LaunchErrorMainState");

            LaunchAdditionalInformation = resourceManager.GetString("LaunchAdditionalInformation");
            ValidationAdditionalInformation = resourceManager.GetString("ValidationAdditionalInformation");
            // ContactSupportRequired sits among the AdditionalInformation keys but has no
            // MainState or short-text partner.
            ContactSupportRequired = resourceManager.GetString("ContactSupportRequired");
            LauncherInstallationMainState = resourceManager.GetString("LauncherInstallationMainState");
            LauncherUpdateMainState = resourceManager.GetString("LauncherUpdateMainState");
            LauncherInstallationErrorMainState = resourceManager.GetString("LauncherInstallationErrorMainState");
            LauncherAdditionalInformation = resourceManager.GetString("LauncherAdditionalInformation");
            HubCommunicationErrorMainState = resourceManager.GetString("HubCommunicationErrorMainState");
            HubCommunicationAdditionalInformation = resourceManager.GetString("HubCommunicationAdditionalInformation");
            HubCommunicationError = resourceManager.GetString("HubCommunicationError");
            RestartRequiredAdditionalInformation = resourceManager.GetString("RestartRequiredAdditionalInformation");
            RestartRequiredOnLaunchAdditionalInformation = resourceManager.GetString("RestartRequiredOnLaunchAdditionalInformation");
            RestartRequired = resourceManager.GetString("RestartRequired");

            // The Updater strings come from the same manager as the rest, so when the fallback
            // table is in use they are read from that table as well.
            UpdaterCheckingCompatibility = resourceManager.GetString("UpdaterCheckingCompatibility");
            UpdaterPreparingForUpdate = resourceManager.GetString("UpdaterPreparingForUpdate");
            UpdaterStartingUpdate = resourceManager.GetString("UpdaterStartingUpdate");
            UpdaterMessageContactSupport = resourceManager.GetString("UpdaterMessageContactSupport");
            UpdaterMainUpdating = resourceManager.GetString("UpdaterMainUpdating");
            UpdaterMainUpdateFailed = resourceManager.GetString("UpdaterMainUpdateFailed");

            // The Vmware, Parallels and RemoteDesktop blocks each read a check text, an installing
            // text and an error text. Parallels and RemoteDesktop also read an upgrading text,
            // while Vmware reads LaunchVmwarePreparingLaunch instead.
            InitializationVmwareCheck = resourceManager.GetString("InitializationVmwareCheck");
            InitializationVmwareInstalling = resourceManager.GetString("InitializationVmwareInstalling");
            InitializationVmwareError = resourceManager.GetString("InitializationVmwareError");
            LaunchVmwarePreparingLaunch = resourceManager.GetString("LaunchVmwarePreparingLaunch");

            InitializationParallelsCheck = resourceManager.GetString("InitializationParallelsCheck");
            InitializationParallelsInstalling = resourceManager.GetString("InitializationParallelsInstalling");
            InitializationParallelsUpgrading = resourceManager.GetString("InitializationParallelsUpgrading");
            InitializationParallelsError = resourceManager.GetString("InitializationParallelsError");

            ReadingInfoFromCitrix = resourceManager.GetString("ReadingInfoFromCitrix");
            SetCitrixWaitingState = resourceManager.GetString("SetCitrixWaitingState");

            InitializationRemoteDesktopCheck = resourceManager.GetString("InitializationRemoteDesktopCheck");
            InitializationRemoteDesktopInstalling = resourceManager.GetString("InitializationRemoteDesktopInstalling");
            InitializationRemoteDesktopUpgrading = resourceManager.GetString("InitializationRemoteDesktopUpgrading");
            InitializationRemoteDesktopError = resourceManager.GetString("InitializationRemoteDesktopError");

            RemoteDesktopRDPFileDownloaded = resourceManager.GetString("RemoteDesktopRDPFileDownloaded");

            // Last reads: once Prepare returns, every declared property has been assigned once
            // from the resources, and is null where its key is missing.
            PortAssignmentErrorMainState = resourceManager.GetString("PortAssignmentErrorMainState");
            PortAssignmentAdditionalInformation = resourceManager.GetString("PortAssignmentAdditionalInformation");
        }

        /// <summary>
        /// Each property is a plain auto-property with a public getter and setter, which
        /// XmlSerializer requires to round-trip it; making one read-only or private would drop it
        /// from the language file.
        /// </summary>
        public string CloseButton { get; set; }
        public string LaterButton { get; set; }
        public string UpdateNowButton { get; set; }
        public string UpdateAvailable { get; set; }
        public string UpdateRequired { get; set; }
        public string UpdateNowRequest { get; set; }
        public string WaitForUpdate { get; set; }
        public string CheckingForUpdates { get; set; }
        public string DownloadingLatestVersion { get; set; }
        public string UnpackingUpdate { get; set; }
        public string UpdatingApplication { get; set; }
        public string FinalisingUpdate { get; set; }

        public string UpdateRequiredError { get; set; }
        public string UpdateRequiredErrorMainState { get; set; }
        public string UpdateRequiredAdditionalInformation { get; set; }

        public string InvalidUpdateLocation { get; set; }
        public string InvalidUpdateMessageFormat { get; set; }
        public string InvalidDownloadPackageStage { get; set; }
        public string InvalidUpdateServerResponse { get; set; }
        public string InvalidUpdateRequest { get; set; }
        public string InvalidUpdateResponse { get; set; }
        public string InvalidPackageLocation { get; set; }
        public string InvalidVersion { get; set; }
        public string PackageLocationAccessDenied { get; set; }
        public string InvalidPackageFileFormat { get; set; }
        public string InvalidUpdateProcedure { get; set; }
        public string InvalidServiceMessage { get; set; }

        /// <summary>
        /// Prepare reassigns every property in this class, so a value set from code lasts only
        /// until Prepare next runs.
        /// </summary>
        public string ValidationRequestReceived { get; set; }
        public string LaunchRequestReceived { get; set; }
        public string RetrieveMessageRequestReceived { get; set; }
        public string DeviceInfoGathered { get; set; }
        public string LaunchingDependency { get; set; }
        public string TokenFileDownloaded { get; set; }
        public string ExecutingLaunchRequest { get; set; }
        public string LaunchingApplication { get; set; }

        public string ValidatingSession { get; set; }
        public string SendingValidationData { get; set; }
        public string ValidationDataSent { get; set; }
        public string CheckLauncherInstalled { get; set; }
        public string LauncherInstalled { get; set; }
        public string LauncherInstallationError { get; set; }
        public string LauncherInstallation { get; set; }
        public string LaunchBePatient { get; set; }

        public string SplashScreenStatus { get; set; }
        public string SessionValidated { get; set; }
        public string GatheringDeviceInfo { get; set; }
        public string PreparingSccmLaunch { get; set; }

        public string LaunchError { get; set; }
        public string ValidationError { get; set; }

        public string DataRequestError { get; set; }
        public string VersioningDataRequestError { get; set; }

        public string UpdatingLauncher { get; set; }
        public string VersioningDataAquired { get; set; }
        public string LauncherUpdated { get; set; }

        public string ValidatingSessionMainState { get; set; }
        public string LaunchingApplicationMainState { get; set; }
        public string ValidationErrorMainState { get; set; }
        public string LaunchErrorMainState { get; set; }

        public string LaunchAdditionalInformation { get; set; }
        public string ValidationAdditionalInformation { get; set; }
        public string ContactSupportRequired { get; set; }

        public string LauncherInstallationMainState { get; set; }
        public string LauncherUpdateMainState { get; set; }
        public string LauncherInstallationErrorMainState { get; set; }
        public string LauncherAdditionalInformation { get; set; }

        public string HubCommunicationErrorMainState { get; set; }
        public string HubCommunicationAdditionalInformation { get; set; }
        public string HubCommunicationError { get; set; }

        /// <summary>
        /// RestartWindowsButton and UpdatesApplied are declared here but read near the top of
        /// Prepare; the position in this list does not matter for loading.
        /// </summary>
        public string RestartRequiredAdditionalInformation { get; set; }
        public string RestartRequiredOnLaunchAdditionalInformation { get; set; }
        public string RestartWindowsButton { get; set; }
        public string RestartRequired { get; set; }
        public string UpdatesApplied { get; set; }

        public string UpdaterCheckingCompatibility { get; set; }
        public string UpdaterPreparingForUpdate { get; set; }
        public string UpdaterStartingUpdate { get; set; }
        public string UpdaterMessageContactSupport { get; set; }
        public string UpdaterMainUpdating { get; set; }
        public string UpdaterMainUpdateFailed { get; set; }

        /// <summary>
        /// Each name here matches both the element name XmlSerializer uses in the language file and
        /// the resource key Prepare reads, so renaming a property changes both unless the resource
        /// key is renamed too.
        /// </summary>
        public string InitializationVmwareCheck { get; set; }
        public string InitializationVmwareInstalling { get; set; }
        public string InitializationVmwareError { get; set; }
        public string LaunchVmwarePreparingLaunch { get; set; }


        public string InitializationParallelsCheck { get; set; }
        public string InitializationParallelsInstalling { get; set; }
        public string InitializationParallelsUpgrading { get; set; }
        public string InitializationParallelsError { get; set; }

        public string ReadingInfoFromCitrix { get; set; }
        public string SetCitrixWaitingState { get; set; }

        public string InitializationRemoteDesktopCheck { get; set; }
        public string InitializationRemoteDesktopInstalling { get; set; }
        public string InitializationRemoteDesktopUpgrading { get; set; }
        public string InitializationRemoteDesktopError { get; set; }

        public string RemoteDesktopRDPFileDownloaded { get; set; }

        /// <summary>
        /// Read last in Prepare; like every property here, each is null after Prepare if the
        /// resource table has no entry with its name.
        /// </summary>
        public string PortAssignmentErrorMainState { get; set; }
        public string PortAssignmentAdditionalInformation { get; set; }
    }
}
