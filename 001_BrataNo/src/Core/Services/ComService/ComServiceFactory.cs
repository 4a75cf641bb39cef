/*
 * Builds the IComService implementation as a JukeboxComService, handing it the configuration and
 * logger stored by the constructor, so each Create call returns a new instance.
 */
using BrataNo.Core.Configuration;
using BrataNo.Core.Logger;
using BrataNo.Core.Services.Factory;

namespace BrataNo.Core.Services.ComService
{
    public class ComServiceFactory : IFactory<IComService>
    {
        public ComServiceFactory(ConfigurationBuilder configuration, ILogger logger)
        {
            m_configuration = configuration;
            m_logger = logger;
        }

        public IComService Create ()
        {
            return new JukeboxComService(m_configuration, m_logger);
        }

        private ConfigurationBuilder m_configuration;
        private ILogger m_logger;
    }
}
