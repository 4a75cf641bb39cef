/*
 * Holds the chosen interface language and maps it to a culture code through a fixed two-entry
 * table. A null or empty language becomes English, either in the string constructor or later in
 * Prepare.
 */
using System.Collections.Generic;
using BrataNo.Core.Logger;

namespace BrataNo.Core.Configuration.Language
{
    public class LanguageConfiguration: Configurable
    {
        public const string DEFAULT_LANGUAGE = "English";
        public const string DEFAULT_LANGUAGE_FILE_EXTENSION = ".xml";

        private static Dictionary<string, string> m_languageCodes = new Dictionary<string, string>()
        {
            { "English", "en-US" },
            { "German", "de-DE" }
        };

        public LanguageConfiguration() { }

        public LanguageConfiguration(string language)
        {
            this.Language = string.IsNullOrEmpty(language) ? DEFAULT_LANGUAGE : language;
        }

        /// <summary>
        /// Language configuration
        /// </summary>
        public string Language { get; set; }

        public string LanguageCode
        {
            get
            {
                // The lookup is exact and case-sensitive, so any Language other than "English" or
                // "German" throws KeyNotFoundException. A null Language (parameterless
                // constructor, Prepare not yet called) throws ArgumentNullException.
                return m_languageCodes[this.Language];
            }
        }

        public override void Prepare(ILogger logger) {
            if (string.IsNullOrEmpty(this.Language)) {
                this.Language = DEFAULT_LANGUAGE;
            }
        }

    }
}
