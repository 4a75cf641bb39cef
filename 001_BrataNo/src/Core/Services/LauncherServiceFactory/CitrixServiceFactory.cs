using BrataNo.Core.Configuration;
using BrataNo.Core.Logger;
using BrataNo.Core.Services.Factory;

namespace BrataNo.Core.Services.LauncherServiceFactory
{
    /// <summary>
    /// Defines an Citrix Service factory
    /// </summary>
    public class CitrixServiceFactory : IFactory<ICitrixService>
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
        /// Initialises the Citrix service factory.
        /// </summary>
        /// <param name="configuration">The configuration builder instance.</param>
        /// <param name="logger">The logger instance.</param>
        public CitrixServiceFactory( ConfigurationBuilder configuration , ILogger logger )
        {
            // store the configuration
            m_configuration = configuration;

            // store the logger
            m_logger = logger;
        }

        /// <summary>
        /// Creates the instance of an Citrix service.
        /// </summary>
        public ICitrixService Create()
        {
            // Every call builds a new launcher with the configuration and logger given to this
            // factory.
            return new BrataNo.Core.Services.LauncherService.CitrixLauncherService(m_configuration, m_logger);
        }
    }
}
