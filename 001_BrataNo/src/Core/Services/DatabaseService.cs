/*
 * Keeps the current user's port association alive through a Windows service client.
 * InitialiseService starts a timer that fires after one minute and then every five minutes, asking
 * AAWinService to refresh the access time for the logon SID; DisposeService stops it.
 * GenerateAndSavePort and DeletePortAssociationOnShutdown pass a caller-given SID to the same
 * client, and the delete stops the timer first.
 */
using BrataNo.Core.Configuration;
using BrataNo.Core.Logger;
using System;
using System.Security.Principal;
using System.Threading;

namespace BrataNo.Core.Services
{
    public class DatabaseService : IDatabaseService, global::Services.IService
    {
        public DatabaseService(ConfigurationBuilder configuration, ILogger logger)
        {
            Configuration = configuration;
            Logger = logger;            
        }

        /// <summary>
        /// Null until InitialiseService runs; DisposeService tolerates that through the
        /// null-conditional call.
        /// </summary>
        private Timer m_timer;

        /// <summary>
        /// Runs on a thread-pool thread; exceptions are logged here because one escaping a timer
        /// callback would end the process.
        /// </summary>
        private void RefreshPortCallback(Object state)
        {
            try
            {
                RefreshPortAssociationAccessTime();
            }
            catch (Exception ex)
            {
                Logger.LogException(this, "Exception caught while refreshing port association timestamp.", ex);
            }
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

        public void DeletePortAssociationOnShutdown(string userSid)
        {
            // Stops further refresh ticks before deleting, so the timer does not keep touching the
            // association once shutdown begins.
            DisposeService();

            using (WinService.AAWinService client = new WinService.AAWinService())
            {
                client.DeletePortAssociation(userSid);
            }
        }

        public int GenerateAndSavePort(string userSid, int startPort)
        {
            // Stays -1 when the service call throws; the error is logged with the inner
            // exception's message, or nothing when there is none.
            int generatedPort = -1;

            try
            {
                using (WinService.AAWinService client = new WinService.AAWinService())
                {
                    generatedPort = client.GenerateAndSavePort(userSid, startPort);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(this, ex.Message + "; InnerException: " + ex.InnerException?.Message);
            }

            return generatedPort;
        }

        public void RefreshPortAssociationAccessTime()
        {
            using (WinService.AAWinService client = new WinService.AAWinService())
            {
                // Uses the current logon session's SID rather than a caller-supplied one.
                client.RefreshPortAssociationAccessTime(Utilities.LogonSid.GetLogonSid.getLogonSid());
            }
        }

        public void InitialiseService()
        {
            m_timer = new Timer(RefreshPortCallback, null, 60000, 5*60*1000);
        }

        public void DisposeService()
        {
            m_timer?.Dispose();
        }
    }
}
