using System;
using System.Net;
using BrataNo.Core.Configuration;
using BrataNo.Core.Configuration.Factory;
using BrataNo.Core.Configuration.Language;
using BrataNo.Core.Logger;
using BrataNo.Core.Logger.WindowsLogger;
using S2Updater.UserInterface;

namespace S2Updater
{
    /// <summary>
    /// Entry point of the updater: the logger, configuration and language as the client's start
    /// makes them, then the update container.
    /// </summary>
    internal static class Program
    {
        private const string UpdaterLogName = "S2Updater";
        private const string UpdaterLogSource = "S2UpdaterLogger";

        [STAThread]
        public static void Main()
        {
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            ILogger logger;
            try
            {
                logger = LoggerFactory.Create(UpdaterLogName, UpdaterLogSource);
            }
            catch (Exception)
            {
                // Without a logger nothing can be reported, hence the updater cannot run.
                return;
            }
            string errorMessage;
            ConfigurationBuilder configuration = ConfigurationFactory.CreateConfiguration(logger, out errorMessage);
            if (configuration == null)
            {
                return;
            }
            logger.ChangeLogLevel(configuration.ApplicationConfiguration.GeneralConfiguration.LogLevel.Value);
            LanguageData language = ConfigurationFactory.CreateLanguageData(configuration.LanguageConfiguration.Language, logger);
            new UpdateContainer(configuration, language, logger).Run();
        }
    }
}
