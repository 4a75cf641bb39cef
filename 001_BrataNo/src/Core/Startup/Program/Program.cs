/*
 * Starts the application. Main sets the network protocols, creates the logger and configuration,
 * removes leftover lock and temp files and loads language data. It then builds each service
 * through its factory and bundles the services with a Session into the context passed to
 * Program.Run. Main returns without starting the UI if the logger, configuration or language
 * cannot be created. Run raises the process priority and hands the static Mediator, which Main
 * creates beforehand, to the UI container.
 */
using Ionic.Zip;
using BrataNo.Core.Configuration;
using BrataNo.Core.Configuration.Application;
using BrataNo.Core.Configuration.Factory;
using BrataNo.Core.Configuration.Folders;
using BrataNo.Core.Configuration.Language;
using BrataNo.Core.Configuration.Product;
using BrataNo.Core.Context;
using BrataNo.Core.Logger;
using BrataNo.Core.Logger.WindowsLogger;
using BrataNo.Core.Services;
using BrataNo.Core.Services.ComService;
using BrataNo.Core.Services.DataRequestService;
using BrataNo.Core.Services.DataTransferService;
using BrataNo.Core.Services.DatabaseServiceFactory;
using BrataNo.Core.Services.LauncherServiceFactory;
using BrataNo.Core.Services.ParallelsServiceFactory;
using BrataNo.Core.Services.RemoteDesktopServiceFactory;
using BrataNo.Core.Services.VerificationService;
using BrataNo.Core.Services.VmwareServiceFactory;
using BrataNo.Core.Session;
using BrataNo.UserInterface.Containers;
using BrataNo.UserInterface.Mediators;
using BrataNo.UserInterface.Screens.Launcher;
using Services.ComService;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows;
using Ionic.Zlib;

namespace BrataNo.Core.Startup.Program
{
    internal class Program
    {
        public Program(ApplicationContext context)
        {
            // Main builds this context from the service registry and the session.
            this.Context = context;
        }

        /// <summary>
        /// Initializes Application context instance and starts the UI container to run BrataNo application
        /// </summary>
        public void Run()
        {
            BrataNo.Core.Session.Session session = this.Context.Session;
            session.Logger.LogInformation(this, "Started running BrataNo JallaTia.");

            Process currentProcess = Process.GetCurrentProcess();
            // High priority applies to the whole process for the rest of the run, not only to
            // start-up.
            currentProcess.PriorityClass = ProcessPriorityClass.High;

            // Mediator is the static field that Main assigns, so calling Run without Main having
            // run first would pass null.
            ApplicationContainer applicationContainer = new ApplicationContainer(this.Context, Mediator);
            applicationContainer.Run();
            // Logged once applicationContainer.Run returns.
            session.Logger.LogInformation(this, "Exiting BrataNo JallaTia");
        }
        /// <summary>
        /// Static so that the static Main can create it before any Program instance exists.
        /// </summary>
        private static Mediator Mediator;

        public ApplicationContext Context { get; private set; }

        /// <summary>
        /// WPF requires its UI thread to run in a single-threaded apartment, which is why Main
        /// carries STAThread.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            // Enables TLS 1.0, 1.1 and 1.2 process-wide for connections made through
            // ServicePointManager, before any service is created.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            var app = Application.Current;
            Mediator = new Mediator();
            ILogger logger = CreateLogger();
            if (logger == null)
            {
                // No logger was created, hence we cannot run the app
                return;
            }
            // The configuration must exist before anything else can read it, and a null result
            // ends Main here.
            ConfigurationBuilder configuration = CreateConfiguration(logger);
            if (configuration == null)
            {
                // No configuration was created, hence we cannot run the app
                return;
            }
            // Selects the top-level files in the company folder under local application data whose
            // lowercased extension is .lck, so "a.LCK" matches but "a.lck.bak" does not. The
            // filter is lazy and only runs during the foreach.
            IEnumerable<string> files = Directory.EnumerateFiles(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), ProductInformation.CompanyName), "*.*", SearchOption.TopDirectoryOnly).Where(s => Path.GetExtension(s).ToLowerInvariant().Equals(".lck"));
            // One try wraps the whole loop, so the first file that cannot be deleted ends the loop
            // and any later lock files are left in place.
            try
            {
                foreach (string lockFile in files)
                {
                    File.Delete(lockFile);
                }
            }
            catch (Exception)
            {
            }
            GeneralConfiguration generalConfiguration = configuration.ApplicationConfiguration.GeneralConfiguration;
            // Applied before language loading and service creation, so their log calls are already
            // filtered, but only by loggers that override ChangeLogLevel.
            logger.ChangeLogLevel(generalConfiguration.LogLevel.Value);
            ClearTempFolder();

            // Loads the language named in the configuration, and a null result stops start-up.
            LanguageData language = ConfigurationFactory.CreateLanguageData(configuration.LanguageConfiguration.Language, logger);
            if (language == null)
            {
                // No language was loaded, hence we cannot run the app
                return;
            }
            IVerificationService verificationService = new VerificationServiceFactory(configuration, logger).Create();
            
            ITransferService transferService = new DataTransferServiceFactory(configuration, logger).Create();
            IRequestService requestService = new DataRequestServiceFactory(configuration, logger).Create();
            ILauncherService launcherService = new LauncherServiceFactory(configuration, logger).Create();
            IComService comService = new ComServiceFactory(configuration, logger).Create();
            ISccmComService sccmComService = new SccmComServiceFactory(configuration, logger).Create();
            IVmwareService vmwareService = new VmwareServiceFactory(configuration, logger).Create();
            IParallelsService parallelsService = new ParallelsServiceFactory(configuration, logger).Create();
            ICitrixService citrixService = new CitrixServiceFactory(configuration, logger).Create();
            IRemoteDesktopService remoteDesktopService = new RemoteDesktopServiceFactory(configuration, logger).Create();
            IDatabaseService databaseService = new DatabaseServiceFactory(configuration, logger).Create();
            // ServiceRegistry takes the services by position in its own order, which differs from
            // the order they are created in, so any added service must match its constructor
            // signature.
            ServiceRegistry serviceRegistry = new ServiceRegistry(transferService, requestService, verificationService, launcherService, comService, sccmComService, vmwareService, parallelsService, citrixService, remoteDesktopService, databaseService);
            // args is passed on unchanged, and AppStartedManually reads it later.
            BrataNo.Core.Session.Session session = new BrataNo.Core.Session.Session(logger, configuration, language, args);
            Program program = new Program(new ApplicationContext(serviceRegistry, session));
            program.Run();
        }

        /// <summary>
        /// Deletes top-level .tok and .rdp files from the application temp folder, matching the
        /// names after lowercasing. Each delete has its own try, so one locked file does not stop
        /// the rest. Any other failure, such as a missing folder, is also swallowed by the outer
        /// catch.
        /// </summary>
        private static void ClearTempFolder()
        {
            try
            {
                // A null or empty temp folder setting skips the clearing altogether.
                if (!string.IsNullOrEmpty(ApplicationFolders.ApplicationTempFolder))
                {
                    IEnumerable<string> files = Directory.EnumerateFiles(ApplicationFolders.ApplicationTempFolder, "*.*", SearchOption.TopDirectoryOnly).Where(s => s.ToLower().EndsWith(".tok") || s.ToLower().EndsWith(".rdp"));
                    foreach (string file in files)
                    {
                        try
                        {
                            File.Delete(file);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Creates the logger, since this is the only single class that cannot be loaded from cofiguration,
        /// because the logger is used for loggging the configuration in the first place
        /// </summary>
        /// <returns>ILogger instance where the whole application logs</returns>
        private static ILogger CreateLogger()
        {
            try
            {
                // Any exception from the factory yields null, which makes Main return before the
                // configuration is loaded.
                return LoggerFactory.Create();
            }
            catch (Exception)
            {
                // If we get here we can't log the exception anywhere
            }

            return null;
        }

        /// <summary>
        /// Creates the configuration builder instance through the configuration factory
        /// </summary>
        /// <param name="logger">Logger instance that is saved to the configuration builder</param>
        /// <returns>ConfigurationBuilder instance initialized from various file configurations</returns>
        private static ConfigurationBuilder CreateConfiguration(ILogger logger)
        {
            string path;
            ConfigurationBuilder configuration = ConfigurationFactory.CreateConfiguration(logger, out path);
            // The queued configuration exceptions are drained once the builder has been made, even
            // when the builder is null.
            NotifyConfigurationExceptions(ConfigurationFactory.ConfigurationExceptions());
            return configuration;
        }

        /// <summary>
        /// Discards each exception that was raised during the configuration parsing
        /// </summary>
        /// <param name="exceptions">All of the exceptions that were raised during the configuration parsing</param>
        private static void NotifyConfigurationExceptions(Queue<Exception> exceptions)
        {
            while (exceptions.Count() != 0)
            {
                exceptions.Dequeue();
            }
        }
    }
}
