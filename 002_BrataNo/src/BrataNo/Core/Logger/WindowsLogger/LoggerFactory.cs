/*
 * Hands out EventLogger instances, either with fixed log and source names or with names the caller
 * supplies. Each call builds a new logger, which may register an event source and create its log
 * folder.
 */
namespace BrataNo.Core.Logger.WindowsLogger
{
    using BrataNo.Core.CommonTypes.Logger;

    // logging facility.
    public class LoggerFactory
    {
        static string BRATANO_LOG_NAME = "S2JallaTia";
        static string BRATANO_LOG_SOURCE = "S2JallaTiaLogger";

        public static ILogger Create()
        {
            return Create(BRATANO_LOG_NAME, BRATANO_LOG_SOURCE);
        }

        public static ILogger Create(string logName, string logSource)
        {
            return new BrataNo.Core.Modules.Loggers.WindowsLogger.EventLogger(logName, logSource);
        }
        
    }
}
