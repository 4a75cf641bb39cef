using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Management;
using System.Text;
using System.Threading;
using System.Timers;
using Services.ComService;
using BrataNo.Core.Common.CommonTypes.Generic;
using BrataNo.Core.Common.RegistryAccess;
using BrataNo.Core.Common.Wrapper.DataRequest;
using BrataNo.Core.CommonTypes.Com;
using BrataNo.Core.Configuration;
using BrataNo.Core.Logger;
using BrataNo.Core.Services.Factory;

namespace BrataNo.Core.Services.ComService
{
    /// <summary>
    /// Specifies the SCCM Com Service.
    /// </summary>
    public class SccmComService : BaseService, ISccmComService
    {
        /// <summary>
        /// True if timeout has occurred during installation.
        /// </summary>
        private bool m_sccm_install_timeout;

        /// <summary>
        /// Identifies if the timer was timed out.
        /// </summary>
        private bool m_timer_timeout;

        /// <summary>
        /// Occurs when a query available applications has returned a response.
        /// </summary>
        public event EventHandler<SccmAvailableAppsEventArgs> AvailableApplicationsQueried;

        /// <summary>
        /// Occurs when checking for an application installed has returned a response.
        /// </summary>
        public event EventHandler<SccmAppInstallStatusEventArgs> ApplicationInstalledChecked;

        /// <summary>
        /// Occurs on SCCM launch error.
        /// </summary>
        public event EventHandler SccmLaunchError;

        /// <summary>
        /// Occurs on SCCM gathering data error.
        /// </summary>
        public event EventHandler SccmGatheringDataError;
        
        /// <summary>
        /// Occurs on SCCM found application.
        /// </summary>
        public event EventHandler<GenericEventArgs<string>> SccmFoundApplication;

        /// <summary>
        /// Current application status.
        /// </summary>
        private string m_currentApplicationStatus;

        /// <summary>
        /// Current application in progress action.
        /// </summary>
        private string[] m_currentApplicationInProgressActions;

        /// <summary>
        /// The 'enabled' option for values in registry
        /// </summary>
        private static String EnabledOption
        {
            // The registry value is compared against this string after lowercasing, so only the
            // exact text "1" switches SCCM validation off.
            get { return ( "1" ); }
        }
        
        /// <summary>
        /// Holds the result of querying for available applications.
        /// </summary>
        private List<string> m_availableApplications = new List<string>();

        /// <summary>
        /// Represents the action counter.
        /// </summary>
        private int progressActionCounter;

        /// <summary>
        /// Defines the maximum allowed actions.
        /// </summary>
        private const int PROGRESSACTIONCOUNTER = 10;
        
        /// <summary>
        /// Holds the current launch parameters, usually set at start of the flow to be accessed at any time.
        /// </summary>
        private JsonSccmLaunchParameters m_currentLaunchParameters;
        
        /// <summary>
        /// Indicates whether SCCM client tries to install until it is installed.
        /// </summary>
        private bool m_checkUntilInstalled;
        
        /// <summary>
        /// Used to poll the sccm install for completion
        /// </summary>
        private System.Timers.Timer m_timer = new System.Timers.Timer();
        
        /// <summary>
        /// Used for time out on the sccm install  
        /// </summary>
        private System.Timers.Timer m_sccm_install_timer = new System.Timers.Timer();

        /// <summary>
        /// Holds the background worker, the ideal solution for doing long tasks in 
        /// a separate thread and notifying when completed.
        /// </summary>
        private BackgroundWorker m_worker;

        /// <summary>
        /// Lock used for thread safety.
        /// </summary>
        private object m_lock = new object();

        /// <summary>
        /// Character that represents sccm client major version number 
        /// when greater or equals to 5 indicates that 2012 (or later) client is installed 
        /// </summary>
        private const char m_2012MajorVersionNumber = '5';

        /// <summary>
        /// Indicates whether 2012 (or later) sccm client is installed or not
        /// </summary>
        private bool m_using2012AndLaterClient;

        /// <summary>
        /// Initialises the Sccm com service.
        /// </summary>
        /// <param name="configuration">Instance of the configuration builder.</param>
        /// <param name="logger">Instance of the custom logger.</param>
        public SccmComService( ConfigurationBuilder configuration, ILogger logger )
        {
            // Logger must be assigned before SccmClientActive runs below, because that method logs
            // on every path.
            ConfigurationBuilder = configuration;
            this.Logger = logger;
            // The worker exists from construction, but DoWork has no handler until
            // InitialiseComService subscribes one.
            m_worker = new BackgroundWorker();
            // The client check runs once here and its result gates install, query and status calls
            // for the lifetime of this instance; a client installed later is not seen.
            m_using2012AndLaterClient = SccmClientActive();
        }

        /// <summary>
        /// Initialises the SCCM com service instance.
        /// </summary>
        public void InitialiseService()
        {
            
        }

        /// <summary>
        /// Disposes the SCCM com service instance.
        /// </summary>
        public void DisposeService()
        {
            
        }
        
        /// <summary>
        /// Initialises the com service.
        /// </summary>
        public void InitialiseComService()
        {
            // Subscribing twice would run SccmWorkerDoWork twice per RunWorkerAsync, so this is
            // expected to pair with a single UninitialiseComService.
            m_worker.DoWork += SccmWorkerDoWork;
        }

        /// <summary>
        /// Uninitialises the com service.
        /// </summary>
        public void UninitialiseComService()
        {
            // After this, RunWorkerAsync still starts the worker but no query runs, so a pending
            // status poll simply stops.
            m_worker.DoWork -= SccmWorkerDoWork;
        }

        /// <summary>
        /// Clarifies if the sccm client is available or not.
        /// </summary>
        /// <returns>True if the sccm client is available, false otherwise.</returns>
        public bool SccmClientActive()
        {
            // SCCM stays enabled when the registry value is missing or empty.
            bool enableSccm = true ;
            // get the option from the registry
            String option = RegistryReader.ReadFromRegistry( RegistryConstants.ElmerixRegistryRoot , RegistryConstants.IgnoreSCCM ) ;
            if ( !String.IsNullOrEmpty(option) ) 
            {
				// Lowercasing has no effect on "1", so any other value, including "true", leaves
				// SCCM enabled.
				option = option.ToLower() ;
				if ( option.Equals( SccmComService.EnabledOption ) )
                    enableSccm = false;
            }
            if ( !enableSccm )
            {
                Logger.LogInformation(this, "SCCM apps validation disabled in registry");
                return false ;
            }
            try
            {
                Logger.LogInformation(this, "Checking if SCCM client is present and active");
                AlertSccmFoundApplication("Checking if SCCM client is present and active");
                // Connecting to root\ccm throws ManagementException when the client namespace is
                // absent, which the catch below treats as no client.
                var searcher = new ManagementObjectSearcher(new ManagementScope("root\\ccm"), new WqlObjectQuery("SELECT * FROM sms_client"));

                foreach ( ManagementObject clientObj in searcher.Get() )
                {
                    //in sccm client versions prior to 2012 there was no namespace clientsdk
                    //for revision (patch version) of X.Y.Z, ClientVersion class attribute would be in format X.Y.ZZZ.AAAA
                    if ( clientObj != null )
                    {
                        // ClientVersion is expected to be present; a null value here would throw a
                        // NullReferenceException that the ManagementException catch does not
                        // handle.
                        string clientVersion = clientObj["ClientVersion"].ToString();
                        if ( !string.IsNullOrEmpty(clientVersion) )
                        {
                            // Only the first character is compared, so "5.00.7958.1000" passes; a
                            // major version of 10 or more would compare '1' against '5' and be
                            // treated as an older client.
                            if ( clientVersion[0] >= m_2012MajorVersionNumber )
                            {
                                Logger.LogInformation(this, "Found SCCM client (2012 and later) version : " + clientVersion);
                                AlertSccmFoundApplication("Querying SCCM...");
                                return true;
                            }

                            Logger.LogInformation(this, "Found SCCM client (2007) version : " + clientVersion);
                            AlertSccmFoundApplication("querying SCCM...");
                            // The first client object with a version decides the result; any later
                            // objects are not examined.
                            return false;
                        }
                    }
                }
            }
            catch ( ManagementException e )
            {
                Logger.LogException(this, "Exception - no running SCCM clients found.", e);
                return false;
            }

            Logger.LogInformation(this, "No running SCCM clients found");

            return false;
        }

        /// <summary>
        /// Installs an application.
        /// initiate the installation request through the client DCOM interface. 
        /// It requires the caller to have admin privileges, because its using lock for installation.
        /// </summary>
        /// <param name="launchParameters">Contains the application Id, revision Id and RebootIfNeeded parameter.</param>
        public void SccmInstallApplication(JsonSccmLaunchParameters launchParameters)
        {
            try
            {
                // Install needs the clientsdk namespace, which the version check above only
                // accepts for major version 5 or later.
                if ( !m_using2012AndLaterClient )
                {
                    Logger.LogWarning(this, "No SCCM client 2012 or later found. Stopping Sccm install application request.");
                    AlertSccmLaunchError();
                    return;
                }

                m_currentLaunchParameters = launchParameters;

                // reset application status
                m_currentApplicationStatus = SccmAppInstallStatus.NotInstalled;

                // reset in progress actions
                m_currentApplicationInProgressActions = new string[0];
                ManagementScope scope = new ManagementScope("root\\ccm\\clientsdk");

                // All applications are enumerated here so the matching entry can supply
                // IsMachineTarget to the install parameters.
                ManagementObjectSearcher query = new ManagementObjectSearcher(scope.Path.Path, "SELECT * FROM CCM_Application");

                // Prepare to invoke an application
                ManagementClass appClass = new ManagementClass(scope.Path.Path, "CCM_Application", null);
                ManagementBaseObject inParams = appClass.GetMethodParameters("Install");
                inParams["Id"] = launchParameters.ApplicationId;
                foreach ( ManagementBaseObject application in query.Get() )
                {
                    // When no application matches, only Id is set and the install is invoked
                    // without Revision or IsMachineTarget.
                    if ( ((string)application["Id"]).Equals(launchParameters.ApplicationId) )
                    {
                        inParams["EnforcePreference"] = 0u;
                        inParams["IsMachineTarget"] = application["IsMachineTarget"];
                        inParams["IsRebootIfNeeded"] = launchParameters.RebootIfNeeded;
                        inParams["Revision"] = launchParameters.RevisionId;
                    }
                }

                // Invoke the installation once, through an observer that sets a callback method
                ManagementOperationObserver observer = new ManagementOperationObserver();
                // Every call creates a new observer, so the removal finds nothing to detach; the
                // add is what takes effect.
                observer.Completed -= InstallSccmApplicationCompleted;
                observer.Completed += InstallSccmApplicationCompleted;
                appClass.InvokeMethod(observer, "Install", inParams, null);

                // start the SCCM Install timer
                m_sccm_install_timeout = false;
                // A handler left by an install that completed before the timeout is detached first,
                // so the timer has one handler.
                m_sccm_install_timer.Elapsed -= OnSccmTimerEvent;
                m_sccm_install_timer.Elapsed += new ElapsedEventHandler(OnSccmTimerEvent);
                // 6000 ms is 6 seconds for the asynchronous Install to call back before it is
                // reported as a launch error.
                m_sccm_install_timer.Interval = 6000;
                m_sccm_install_timer.Enabled = true;
            }
            catch ( ManagementException e )
            {
                Logger.LogException(this, "Exception thrown while installing SCCM application.", e);
                AlertSccmLaunchError();
            }
        }

        /// <summary>
        /// SCCM installation complete callback.
        /// </summary>
        private void InstallSccmApplicationCompleted( object sender, CompletedEventArgs e )
        {
            // has the install timed out
            if ( m_sccm_install_timeout )
            {
                Logger.LogInformation(this, "SCCM install method returned. Timeout detected. Exiting.");
                return;
            }

            // disable SCCM install timer
            m_sccm_install_timer.Enabled = false;

            // NoError only means the Install call was accepted; the evaluation state and the poll
            // below decide the outcome.
            if ( e.Status == ManagementStatus.NoError )
            {
                Logger.LogInformation(this, "SCCM install method returned with no error.");

                // check if the return status is Failed even though there is no error
                ManagementScope scope = new ManagementScope("root\\ccm\\clientsdk");
                const string WQL = "CCM_Application";
                // The application id is escaped because it is placed inside a quoted WQL literal.
                string condition = "Id = '" + EscapeWqlValue(m_currentLaunchParameters.ApplicationId) + "'";
                ObjectQuery query = new SelectQuery(WQL, condition);
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, query);

                foreach ( ManagementObject application in searcher.Get() )
                {
                    int evaluationState = 0;

                    // Evaluation State for this application                
                    try
                    {
                        // A missing or non-numeric EvaluationState is logged and left at 0, which
                        // counts as not failed.
                        evaluationState = int.Parse(application["EvaluationState"].ToString());
                    }
                    catch ( Exception exp )
                    {
                        Logger.LogException(this, "Failed to parse EvaluationState.", exp);
                    }

                    // State 4 is logged as a failure but does not stop the flow; the status check
                    // below still runs.
                    if ( evaluationState == 4 )
                    {
                        Logger.LogError(this, "Failed to install SCCM application - EvaluationState is: " + evaluationState);  // would be "EvaluationState is: 4"

                        // keep going for now because there is no reason to stop here as SCCM supports rebooting
                    }
                    else
                    {
                        Logger.LogInformation(this, "SCCM's application EvaluationState does not suggest failed installation so start polling for state change. Evaluation state is: " + evaluationState);
                    }
                }

                // check installation status
                // passing false to specify that it do not need to check until installed, just to check current status
                CheckApplicationInstalled(m_currentLaunchParameters, false);
            }
            else
            {
                // build and log the error detail provided in the StatusObject
                StringBuilder sb = new StringBuilder();
                ManagementBaseObject status = e.StatusObject;
                if ( status != null )
                {
                    foreach ( PropertyData d in status.Properties )
                    {
                        sb.AppendLine("\tproperty: " + d.Name + " value: " + (d.Value != null ? d.Value.ToString() : string.Empty));
                    }
                }
                Logger.LogError(this, "SCCM install method returned error status: " + e.Status + " error data: " + sb );
                // Unsubscribing the worker here stops any later status poll from querying WMI.
                UninitialiseComService();
                AlertSccmLaunchError();
            }
        }

        /// <summary>
        /// Query available applications.
        /// </summary>
        public void QueryAvailableApplications()
        {
            if ( !m_using2012AndLaterClient )
            {
                Logger.LogWarning(this, "No SCCM client 2012 or later found. Stopping Sccm query applications request.");
                // Listeners still get an empty list, so a disabled or older client reads as no
                // available applications.
                m_availableApplications.Clear();
                AlertAvailableApplicationsQueried(m_availableApplications);
                return;
            }

            try
            {
                Logger.LogInformation(this, "Started querying for available applications");

                m_availableApplications.Clear();

                ManagementScope scope = new ManagementScope("root\\ccm\\clientsdk");

                ManagementObjectSearcher query = new ManagementObjectSearcher(scope, new SelectQuery("CCM_Application"));

                ManagementOperationObserver observer = new ManagementOperationObserver();
                observer.ObjectReady += ApplicationFound;
                observer.Completed += ApplicationQueryFinished;

                // Query applications timer setup 
                // Set the timeout variable
                m_timer_timeout = false;
                // Like the install timer, a handler left by an earlier query is detached first.
                m_timer.Elapsed -= OnTimerEvent;
                m_timer.Elapsed += new ElapsedEventHandler(OnTimerEvent);
                // 3000 ms is 3 seconds; ApplicationFound restarts it, so it measures the gap
                // between results rather than the total query time.
                m_timer.Interval = 3000;
                m_timer.Enabled = true;

                // The query is asynchronous; results arrive on WMI threads through
                // ApplicationFound and ApplicationQueryFinished.
                query.Get(observer);

                Logger.LogInformation(this, "Query for available application initialised");
            }
            catch ( ManagementException e )
            {
                Logger.LogException(this, e);
                
                m_availableApplications.Clear();

                AlertAvailableApplicationsQueried(m_availableApplications);
            }
        }

        /// <summary>
        /// On timer event reset the timer timeout.
        /// </summary>
        private void OnTimerEvent( Object source , ElapsedEventArgs e )
        {
            Logger.LogWarning(this, "Timeout occurred while querying available applications");

            m_timer.Enabled = false;

            m_timer.Elapsed -= OnTimerEvent ;

            m_timer_timeout = true;

            // The list may hold only the applications found before the timeout; later callbacks
            // exit early because of the flag.
            AlertAvailableApplicationsQueried(m_availableApplications);
        }

        /// <summary>
        /// On SCCM timer event set the timeout to false
        /// </summary>
        private void OnSccmTimerEvent( Object source , ElapsedEventArgs e )
        {
            Logger.LogWarning(this, "Timeout occurred while installing SCCM application");

            m_sccm_install_timer.Enabled = false;
            m_sccm_install_timer.Elapsed -= OnSccmTimerEvent;

            m_sccm_install_timeout = true;
            // The install callback may still arrive later; the timeout flag makes it return
            // without acting.
            UninitialiseComService();

            AlertSccmLaunchError();
        }

        /// <summary>
        /// Application found callback.
        /// </summary>
        private void ApplicationFound( object sender, ObjectReadyEventArgs obj )
        {
            if ( m_timer_timeout )
            {
                Logger.LogInformation(this, "Previous timeout detected. Exiting 'SCCM Application found'");
                return;
            }
            try
            {
                // reset the timeout
                m_timer.Enabled = false;
                // Setting Enabled false and then true restarts the 3 second countdown from this
                // result.
                m_timer.Interval = 3000;
                m_timer.Enabled = true;
                
                string applicationName = (string)obj.NewObject["FullName"];
                string id = (string)obj.NewObject["Id"];
                Logger.LogInformation(this, "Found available application : " + applicationName);
                Logger.LogInformation(this, "with Id: " + id);
                AlertSccmFoundApplication("SCCM: " + applicationName);

                // The lock guards only Add; Clear and the listener's reads of the list do not take
                // it.
                lock ( m_lock )
                {
                    m_availableApplications.Add(id);
                }
            }
            catch ( ManagementException e )
            {
                Logger.LogException(this, e);
            }
        }

        /// <summary>
        /// Application query finished callback.
        /// </summary>
        private void ApplicationQueryFinished( object sender, CompletedEventArgs obj )
        {
            // After a timeout the listener has already been given the list, so it is not sent a
            // second time.
            if ( m_timer_timeout )
            {
                Logger.LogInformation(this, "Previous timeout detected. Exiting 'finish querying available applications'");
                return;
            }

            // disable the timeout timer
            m_timer.Enabled = false;

            Logger.LogInformation(this, "Finished querying available applications");

            AlertSccmFoundApplication("Finished querying available applications");

            AlertAvailableApplicationsQueried(m_availableApplications);
        }

        /// <summary>
        /// Checks if an application is installed.
        /// </summary>
        /// <param name="launchParameters">The launch parameter containing the application details.</param>
        /// <param name="checkUntilInstalled">Indicates whether SCCM client tries to install until it is installed.</param>
        public void CheckApplicationInstalled(JsonSccmLaunchParameters launchParameters, bool checkUntilInstalled)
        {
            if ( !m_using2012AndLaterClient )
            {
                Logger.LogError(this, "No SCCM client 2012 or later found. Stopping Sccm check application installed request.");
                AlertSccmLaunchError();
                return;
            }

            Logger.LogInformation(this, "Started checking for installed applications status");
            
            m_currentLaunchParameters = launchParameters;
            m_currentApplicationStatus = SccmAppInstallStatus.NotInstalled;
            m_currentApplicationInProgressActions = new string[0];
            // PROGRESSACTIONCOUNTER sets at most 10 polls while in-progress actions are reported;
            // after that the actions are cleared and the current status is reported.
            progressActionCounter = PROGRESSACTIONCOUNTER;

            m_checkUntilInstalled = checkUntilInstalled;

            while ( m_worker.IsBusy ) ;

            m_worker.RunWorkerAsync();
        }

        /// <summary>
        /// The actual logic inside this method is what's happening in another thread.
        /// </summary>
        private void SccmWorkerDoWork( object sender, DoWorkEventArgs e )
        {
            Logger.LogInformation(this, "SCCMWorkerDoWork started...");
            try
            {
                ManagementScope scope = new ManagementScope("root\\ccm\\clientsdk");
                // The application id is escaped because it is placed inside a quoted WQL literal.
                SelectQuery query = new SelectQuery("CCM_Application", "Id = '" + EscapeWqlValue(m_currentLaunchParameters.ApplicationId) + "'");
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, query);

                ManagementOperationObserver appFoundObserver = new ManagementOperationObserver();
                appFoundObserver.ObjectReady += InstalledApplicationFound;
                appFoundObserver.Completed += InstalledApplicationCheckFinished;

                // The same constant gives a 10 second WMI timeout here, reused as seconds rather
                // than as a count.
                searcher.Options.Timeout = new TimeSpan(0, 0, PROGRESSACTIONCOUNTER);
                // ReturnImmediately makes Get return without waiting, so results come through the
                // observer.
                searcher.Options.ReturnImmediately = true ;
                
                searcher.Get(appFoundObserver);

                Logger.LogInformation(this, "Checking for installed application status");
                // The worker thread stays busy for 30 seconds, which sets the poll interval and
                // gives the query time to complete before it is cancelled.
                Thread.Sleep(30000);

                // A query still running after 30 seconds is cancelled, which also fires Completed.
                appFoundObserver.Cancel();
            }
            catch ( ManagementException exception )
            {
                Logger.LogException(this, exception);
                AlertSccmLaunchError();
            }
        }

        /// <summary>
        /// Installed application found.
        /// </summary>
        private void InstalledApplicationFound( object sender, ObjectReadyEventArgs obj )
        {
            try
            {
                string id = (string)obj.NewObject["Id"];
                if ( id.Equals(m_currentLaunchParameters.ApplicationId) )
                {
                    Logger.LogInformation(this, "Found current application class");
                    var installationState = (string)obj.NewObject["InstallState"];
                    // InProgressActions is null when the object has no actions; that is no pending
                    // action.
                    var inProgressActions = (string[])obj.NewObject["InProgressActions"] ?? new string[0];

                    Logger.LogInformation(this, "Current application installation status is : " + installationState);

                    m_currentApplicationStatus = installationState;
                    m_currentApplicationInProgressActions = inProgressActions;
                }
            }
            catch ( ManagementException exception )
            {
                Logger.LogException(this, exception);
                AlertSccmLaunchError();
            }
        }

        /// <summary>
        /// Installation check finished.
        /// </summary>
        private void InstalledApplicationCheckFinished( object sender, CompletedEventArgs obj )
        {
            Logger.LogInformation(this, "Finished verifying application installation state");

            // Each completed check uses one pass; once the count reaches 0 the pending actions are
            // ignored so polling ends.
            if ( --progressActionCounter <= 0 )
            {
                m_currentApplicationInProgressActions = new string[0];
            }

            Logger.LogInformation(this, "SCCM actions pending: {" + string.Join(", ", m_currentApplicationInProgressActions) + "}");

            if ( m_currentApplicationInProgressActions.Length != 0 )
            {
                // There are still some actions running
                while ( m_worker.IsBusy ) ;

                
                // The busy-wait above has just ended, so this test is normally true and the
                // warning path is rarely taken.
                if ( !m_worker.IsBusy )
                {
                    // Sleep to allow all processes to start

                    Thread.Sleep(200);
                    m_worker.RunWorkerAsync();
                    return;
                }

                Logger.LogWarning( this , "SCCM actions are pending but SCCM Com worker report invalid state.");
                AlertApplicationsInstalledChecked(m_currentApplicationStatus);
                return;
            }

            Logger.LogInformation(this, "Current application status " + m_currentApplicationStatus);

            // Anything other than Installed, including a status that was never read, goes through
            // this branch.
            if ( !m_currentApplicationStatus.Equals(SccmAppInstallStatus.Installed) )
            {
                // hook application state up here
                // i.e. if not installed do {...} while until fully installed

                if ( m_checkUntilInstalled )
                {
                    while ( m_worker.IsBusy ) ;

                    if ( !m_worker.IsBusy )
                    {
                        // Sleep to allow all processes to start

                        Thread.Sleep(100);
                        m_worker.RunWorkerAsync();
                        return;
                    }

                    Logger.LogWarning(this, "SCCM Com worker invalid state");
                    AlertApplicationsInstalledChecked(m_currentApplicationStatus);
                    return;
                }

                Logger.LogWarning(this, "SCCM Client application not installed");

                // log here - no further requests should be made to SCCM.
                AlertApplicationsInstalledChecked(SccmAppInstallStatus.InitialNotInstalled);

                return;
            }

            Logger.LogInformation(this, "Notifying installed application state");

            AlertApplicationsInstalledChecked(m_currentApplicationStatus);
        }

        /// <summary>
        /// Escapes a value for use inside a quoted WQL string literal.
        /// </summary>
        /// <param name="value">The value to escape.</param>
        /// <returns>The escaped value.</returns>
        private static string EscapeWqlValue( string value )
        {
            // Backslashes are doubled before quotes are escaped; in the other order the backslash
            // added for the quote would be doubled too. For example, a'b becomes a\'b.
            return value == null ? null : value.Replace("\\", "\\\\").Replace("'", "\\'");
        }

        /// <summary>
        /// Alert available applications queried.
        /// </summary>
        /// <param name="availableApplications">The list of available applications Id's.</param>
        private void AlertAvailableApplicationsQueried( List<string> availableApplications )
        {
            if ( AvailableApplicationsQueried != null )
            {
                var args = new SccmAvailableAppsEventArgs(availableApplications);
                // The live list is passed on, so a later Clear or Add also changes what the
                // listener holds.
                AvailableApplicationsQueried.Invoke(this, args);
            }
        }

        /// <summary>
        /// Alert applications install checked.
        /// </summary>
        /// <param name="applicationStatus">The application status</param>
        private void AlertApplicationsInstalledChecked( string applicationStatus )
        {
            if ( ApplicationInstalledChecked != null )
            {
                // The event carries the stored launch parameters, which a later install or check
                // call may already have replaced.
                var args = new SccmAppInstallStatusEventArgs(m_currentLaunchParameters, applicationStatus);
                ApplicationInstalledChecked.Invoke(this, args);
            }
        }

        /// <summary>
        /// Alert SCCM launch error.
        /// </summary>
        private void AlertSccmLaunchError()
        {
            if ( SccmLaunchError != null )
            {
                var args = new EventArgs();
                SccmLaunchError.Invoke(this, args);
            }
        }

        /// <summary>
        /// Alert SCCM gathering data error.
        /// </summary>
        private void AlertSccmGatheringDataError()
        {
            if ( SccmGatheringDataError != null )
            {
                var args = new EventArgs();
                SccmGatheringDataError.Invoke(this, args);
            }
        }

        /// <summary>
        /// Alert SCCM found application .
        /// </summary>
        private void AlertSccmFoundApplication( string foundApplication )
        {
            if ( SccmFoundApplication != null )
            {
                var args = new GenericEventArgs<string>(foundApplication);
                SccmFoundApplication.Invoke(this, args);
            }
        }

        /// <summary>
        /// Holds the logger.
        /// </summary>
        private ILogger Logger { get; set; }

        /// <summary>
        /// Holds the configuration builder.
        /// </summary>
        private ConfigurationBuilder ConfigurationBuilder { get; set; }
    }
}
