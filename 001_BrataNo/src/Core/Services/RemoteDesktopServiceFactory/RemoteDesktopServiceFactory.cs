using BrataNo.Core.Logger;

namespace BrataNo.Core.Services.RemoteDesktopServiceFactory
{
    /// <summary>
    /// Factory that is used to create Remote Desktop service objects.
    /// </summary>
    public class RemoteDesktopServiceFactory : Factory.IFactory<IRemoteDesktopService>
    {
        /// <summary>
        /// Held only to pass to each RemoteDesktopService created.
        /// </summary>
        private Configuration.ConfigurationBuilder m_configuration;

        private ILogger m_logger;
        public RemoteDesktopServiceFactory(Configuration.ConfigurationBuilder configuration, ILogger logger)
        {
            m_configuration = configuration;
            m_logger = logger;
        }

        /// <summary>
        /// Creates and instance of RemoteDesktopService service object.
        /// </summary>
        /// <returns>Instance of RemoteDesktopService service object.</returns>
        public IRemoteDesktopService Create()
        {
            // Every call returns a new RemoteDesktopService that shares the same configuration and
            // logger.
            return new RemoteDesktopService(m_configuration, m_logger);
        }
    }
}
