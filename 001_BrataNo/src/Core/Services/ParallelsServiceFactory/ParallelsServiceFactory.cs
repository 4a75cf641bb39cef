/*
 * Creates a new ParallelsService on every Create call, handing each one the configuration and
 * logger stored when the factory was constructed.
 */
using BrataNo.Core.Configuration;
using BrataNo.Core.Logger;
using BrataNo.Core.Services.Factory;

namespace BrataNo.Core.Services.ParallelsServiceFactory
{
    public class ParallelsServiceFactory : IFactory<IParallelsService>
    {
        private ConfigurationBuilder m_configuration;
        private ILogger m_logger;

        public ParallelsServiceFactory(ConfigurationBuilder configuration, ILogger logger)
        {
            m_configuration = configuration;
            m_logger = logger;
        }

        public IParallelsService Create()
        {
            return new ParallelsService(m_configuration, m_logger);
        }
    }
}
