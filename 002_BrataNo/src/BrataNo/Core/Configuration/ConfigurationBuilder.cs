/*
 * Holds the application and language configuration sections and readies them together. The type is
 * serializable but the logger field is excluded, so a deserialized instance has no logger until
 * Prepare runs. Prepare replaces any missing section with a default instance and then calls each
 * section's own Prepare, so once it returns neither property is null.
 */
using BrataNo.Core.Configuration.Application;
using BrataNo.Core.Configuration.Language;
using BrataNo.Core.Logger;
using System;

namespace BrataNo.Core.Configuration
{
    [Serializable]
    public class ConfigurationBuilder : Configurable
    {
        [NonSerialized]
        private ILogger m_logger = null;

        public ConfigurationBuilder() { }

        public ConfigurationBuilder(ApplicationConfiguration applicationConfiguration, LanguageConfiguration languageConfiguration)
        {
            ApplicationConfiguration = applicationConfiguration;
            LanguageConfiguration = languageConfiguration;
        }

        #region Properties

        public ApplicationConfiguration ApplicationConfiguration { get; set; }

        public LanguageConfiguration LanguageConfiguration { get; set; }

        #endregion

        public override void Prepare(ILogger logger)
        {
            this.m_logger = logger;

            if (ApplicationConfiguration == null)
            {
                ApplicationConfiguration = new ApplicationConfiguration();
            }
            if (LanguageConfiguration == null)
            {
                LanguageConfiguration = new LanguageConfiguration();
            }

            // Both sections get the same logger, application first and then language.
            ApplicationConfiguration.Prepare(logger);
            LanguageConfiguration.Prepare(logger);
        }
    }
}
