/*
 * Creates a separate VerificationService on each Create call from the stored configuration and
 * logger, so each service builds its own MachineInfo for gathering device data.
 */
using BrataNo.Core.Configuration;
using BrataNo.Core.Logger;
using BrataNo.Core.Services.Factory;

namespace BrataNo.Core.Services.VerificationService
{
    public class VerificationServiceFactory : IFactory<IVerificationService>
    {
        private ConfigurationBuilder m_configuration;
        private ILogger m_logger;

        public VerificationServiceFactory(ConfigurationBuilder configuration, ILogger logger)
        {
            m_configuration = configuration;
            m_logger = logger;
        }

        public IVerificationService Create()
        {
            return new VerificationService(m_configuration, m_logger);
        }
    }
}
