using BrataNo.Core.Configuration;
using BrataNo.Core.Logger;
using BrataNo.Core.Services.Factory;

namespace BrataNo.Core.Services.LauncherServiceFactory
{
    /// <summary>
    /// Defines a Launcher service factory
    /// </summary>
    public class LauncherServiceFactory : IFactory<ILauncherService>
    {
        /// <summary>
        /// Configuration builder instance for passing configuration into service.
        /// </summary>
        private ConfigurationBuilder m_configuration;
        
        /// <summary>
        /// Logger instance for passing logger into service.
        /// </summary>
        private ILogger m_logger;
        
        /// <summary>
        /// Initialises the launcher service factory.
        /// </summary>
        /// <param name="configuration">The configuration builder instance.</param>
        /// <param name="logger">The logger instance.</param>
        public LauncherServiceFactory( ConfigurationBuilder configuration , ILogger logger )
        {
            // store the configuration
            m_configuration = configuration;

            // store the logger
            m_logger = logger;
        }

        /// <summary>
        /// Creates the instance of an Launcher service.
        /// </summary>
        public ILauncherService Create()
        {
            // The launcher built here is a JukeboxLauncherService, even though the factory and
            // interface use the general launcher name.
            return new BrataNo.Core.Services.LauncherService.JukeboxLauncherService(m_configuration, m_logger);
        }
    }
}
