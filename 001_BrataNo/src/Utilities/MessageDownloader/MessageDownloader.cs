/*
 * Fetches a message through a hub HTTP client on a thread-pool task and reports the outcome
 * through two events instead of a return value. Callers subscribe to MessageDownloadSuccess and
 * MessageDownloadError before calling DownloadMessage, which returns immediately. Handlers
 * therefore run on the background task's thread, not the caller's. An empty reply or any exception
 * raises the error event. Otherwise the reply, with a fixed scheme prefix removed, goes to the
 * success event.
 */
using BrataNo.Core.Common.Wrapper.DataRequest;
using BrataNo.Core.Configuration;
using BrataNo.Core.Logger;
using System;
using System.Linq;
using System.Threading.Tasks;
using Utilities.Http;

namespace Utilities.MessageDownloader
{
    public class MessageDownloader
    {
        public ILogger Logger { get; set; }

        private HubHttpClient m_hubClient;

        public MessageDownloader(ConfigurationBuilder configuration, ILogger logger)
        {
            Logger = logger;
            // Created once per downloader and shared by every download it starts.
            m_hubClient = new HubHttpClient(configuration, logger);
        }

        public event EventHandler<string> MessageDownloadSuccess;
        public event EventHandler MessageDownloadError;

        //Retrieves the protocol launch message in the background.
        public void DownloadMessage(JsonRetrieveMessageRequest request)
        {
            //Retrieving a launch message from the cm polls for around a minute, causing the request to hang the main thread.
            Task.Run(async () =>
            {
                Logger.LogInformation(this, "Executing retrieve message launch request...");

                try
                {
                    // Any exception thrown by this awaited call is caught below and turned into
                    // the error event, so nothing escapes the task.
                    var messageStr = await m_hubClient.GetClientMessage(request.RequestBody.Parameters);
                    if (string.IsNullOrEmpty(messageStr))
                    {
                        Logger.LogError(this, "Failed to retrieve protocol launch message.");
                        AlertSimpeEvent(MessageDownloadError);
                        return;
                    }

                    // Only a leading copy of the prefix is removed: the prefix followed by abc
                    // becomes abc, and a reply without the prefix is passed on unchanged.
                    string protocolString = "elmerixhub://";
                    if (messageStr.StartsWith(protocolString))
                    {
                        messageStr = messageStr.Substring(protocolString.Length);
                    }

                    Logger.LogInformation(this, "Executed retieve message launch request.");
                    AlertMessageDownloadSuccess(messageStr);
                }
                catch (Exception e)
                {
                    Logger.LogException(this, "Exception caught while executing retrieve launch request.", e);
                    AlertSimpeEvent(MessageDownloadError);
                }
            });
        }

        protected void AlertMessageDownloadSuccess(string message)
        {
            // With no subscribers the downloaded message is silently dropped.
            if (MessageDownloadSuccess != null)
            {
                MessageDownloadSuccess(this, message);
            }
        }

        /// <summary>
        /// Takes the handler as a parameter, so the null check and the call both use the same
        /// captured value.
        /// </summary>
        protected void AlertSimpeEvent(EventHandler handler)
        {
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
