/*
 * Creates a new DataTransferService on each Create call, so every service it makes gets the
 * configuration and logger objects captured at construction.
 */
using BrataNo.Core.Configuration;
using BrataNo.Core.Logger;
using BrataNo.Core.Services.Factory;

namespace BrataNo.Core.Services.DataTransferService
{
    public class DataTransferServiceFactory : IFactory<ITransferService>
    {
        private ConfigurationBuilder m_configuration;
        private ILogger m_logger;

        public DataTransferServiceFactory(ConfigurationBuilder configuration, ILogger logger)
        {
            m_configuration = configuration;
            m_logger = logger;
        }

        public ITransferService Create()
        {
            return new DataTransferService(m_configuration, m_logger);
        }
    }
}
