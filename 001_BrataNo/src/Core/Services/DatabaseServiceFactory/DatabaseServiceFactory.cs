using BrataNo.Core.Logger;

namespace BrataNo.Core.Services.DatabaseServiceFactory
{
    /// <summary>
    /// Factory that is used to create Database service objects.
    /// </summary>
    public class DatabaseServiceFactory : Factory.IFactory<IDatabaseService>
    {
        /// <summary>
        /// Held only so that each created service gets the same configuration and logger.
        /// </summary>
        private Configuration.ConfigurationBuilder m_configuration;

        private ILogger m_logger;

        public DatabaseServiceFactory(Configuration.ConfigurationBuilder configuration, ILogger logger)
        {
            m_configuration = configuration;
            m_logger = logger;
        }

        /// <summary>
        /// Creates and instance of Database service object.
        /// </summary>
        /// <returns>Instance of Database service object.</returns>
        public IDatabaseService Create()
        {
            // Every call returns a new DatabaseService, so instances share the configuration and
            // logger but nothing else.
            return new DatabaseService(m_configuration, m_logger);
        }
    }
}
