namespace JallaTiaUpdaterService.Common
{
    /// <summary>
    /// The service's event-log names, as the installer registers them.
    /// </summary>
    public abstract class EventLogCommon
    {
        public static string S2UPDATER_SERVICE_LOG_NAME = "S2Service";

        public static string S2UPDATER_SERVICE_LOG_SOURCE = "S2ServiceLogger";
    }
}
