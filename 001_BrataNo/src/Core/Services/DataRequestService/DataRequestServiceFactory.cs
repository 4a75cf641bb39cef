/*
 * Creates IRequestService instances as DataRequestService objects from the stored configuration
 * and logger; each Create call builds a new service, and that service builds its own
 * RequestMonitor.
 */
using BrataNo.Core.Configuration;
using BrataNo.Core.Logger;
using BrataNo.Core.Services.Factory;

namespace BrataNo.Core.Services.DataRequestService
{
    public class DataRequestServiceFactory : IFactory<IRequestService>
    {
        public DataRequestServiceFactory(ConfigurationBuilder configuration, ILogger logger)
        {
            m_configuration = configuration;
            m_logger = logger;
        }

        public IRequestService Create()
        {
            return new DataRequestService(m_configuration, m_logger);
        }

        private ConfigurationBuilder m_configuration;
        private ILogger m_logger;
    }
}
