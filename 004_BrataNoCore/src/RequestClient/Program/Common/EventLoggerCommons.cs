/*
 * Names of the event log and event source under which the request client writes entries.
 */
namespace BrataNo.Core.RequestClient.Program.Common
{
    public abstract class EventLoggerCommons
    {
        public static string S2REQUESTCLIENT_LOG_NAME = "S2RequestClient";

        /// <summary>
        /// Main runs nothing unless this source already exists, since every entry is written to it.
        /// </summary>
        public static string S2REQUESTCLIENT_LOG_SOURCE = "S2RequestClientLogger";
    }
}
