using Services.ComService;
using BrataNo.Core.Configuration;
using BrataNo.Core.Logger;
using BrataNo.Core.Services.Factory;

namespace BrataNo.Core.Services.ComService
{
    /// <summary>
    /// Defines an SCCM service factory
    /// </summary>
    public class SccmComServiceFactory : IFactory<ISccmComService>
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
        /// Initialises the sccm service factory.
        /// </summary>
        /// <param name="configuration">The configuration builder instance.</param>
        /// <param name="logger">The logger instance.</param>
        public SccmComServiceFactory( ConfigurationBuilder configuration , ILogger logger )
        {
            // store the configuration
            m_configuration = configuration;

            // store the logger
            m_logger = logger;
        }

        /// <summary>
        /// Creates the instance of an SCCM service.
        /// </summary>
        public ISccmComService Create()
        {
            // Each call returns a new service, and each one checks the SCCM client in its
            // constructor.
            return new SccmComService( m_configuration , m_logger );
        }
    }
}
