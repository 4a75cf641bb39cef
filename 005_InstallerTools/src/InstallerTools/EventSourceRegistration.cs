/*
 * Registers four event log sources when the product is installed, each bound to its own custom
 * log. A source is created only if it is not yet registered on the machine. Because of that check,
 * running the installer again over an existing install skips the existing sources instead of
 * failing on duplicates.
 */
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.Diagnostics;

namespace InstallerTools
{
    [RunInstaller(true)]
    public class EventSourceRegistration : Installer
    {
        /// <summary>
        /// Each _NAME/_SOURCE pair is the log and source handed to CreateEventSource. A source that
        /// already exists is skipped, so renaming its log here later does not move it.
        /// </summary>
        public static string S2REQUESTCLIENT_LOG_NAME = "S2RequestClient";
        public static string S2REQUESTCLIENT_LOG_SOURCE = "S2RequestClientLogger";
        public static string S2UPDATER_LOG_NAME = "S2Updater";
        public static string S2UPDATER_LOG_SOURCE = "S2UpdaterLogger";
        public static string S2UPDATERSERVICE_LOG_NAME = "S2Service";
        public static string S2UPDATERSERVICE_LOG_SOURCE = "S2ServiceLogger";
        private static string BRATANO_LOG_NAME = "S2JallaTia";
        private static string BRATANO_LOG_SOURCE = "S2JallaTiaLogger";

        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand)]
        public override void Install(IDictionary savedState)
        {
            base.Install(savedState);
            if (!EventLog.SourceExists(BRATANO_LOG_SOURCE))
            {
                EventLog.CreateEventSource(BRATANO_LOG_SOURCE, BRATANO_LOG_NAME);
            }

            if (!EventLog.SourceExists(S2REQUESTCLIENT_LOG_SOURCE))
            {
                EventLog.CreateEventSource(S2REQUESTCLIENT_LOG_SOURCE, S2REQUESTCLIENT_LOG_NAME);
            }

            if (!EventLog.SourceExists(S2UPDATER_LOG_SOURCE))
            {
                EventLog.CreateEventSource(S2UPDATER_LOG_SOURCE, S2UPDATER_LOG_NAME);
            }

            if (!EventLog.SourceExists(S2UPDATERSERVICE_LOG_SOURCE))
            {
                EventLog.CreateEventSource(S2UPDATERSERVICE_LOG_SOURCE, S2UPDATERSERVICE_LOG_NAME);
            }
        }
    }
}
