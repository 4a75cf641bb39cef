/*
 * Loads the application configuration and the language data from XML files and creates default
 * files when they are missing. Both paths deserialize with XmlSerializer and call Prepare to fill
 * defaults, and where a file is written the prepared object is serialized back. Folder paths come
 * from ApplicationFolders. Failures are logged and also collected in a shared static queue, which
 * CreateConfiguration empties at its start.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.Collections.Generic;

using BrataNo.Core.Logger;
using BrataNo.Core.Configuration.Folders;
using BrataNo.Core.Configuration.Language;
using System.Collections;

namespace BrataNo.Core.Configuration.Factory
{
    public class ConfigurationFactory
    {
        private const string LANGUAGE_DEFAULT = "English.xml";
        private const string LANGUAGE_EXT = ".xml";

        /// <summary>
        /// Returns the live static queue itself, so later calls keep adding to the queue the caller
        /// already holds.
        /// </summary>
        public static Queue<Exception> ConfigurationExceptions()
        {
            return m_exceptionQueue;
        }

        /// <summary>
        /// Has three outcomes: a prepared object read from the file; null (the default of T) after
        /// a read or Prepare failure, with errorMessage set; or, when the file is absent, a new
        /// prepared T that is also written to path.
        /// </summary>
        static private T LoadConfigFile<T>(string path, ILogger logger, ref string errorMessage) where T : Configurable, new()
        {
            T configuration = null;

            if (File.Exists(path))
            {
                try
                {
                    configuration = Deserialize(path, typeof(T)) as T;
                    configuration.Prepare(logger);
                }
                catch (Exception e)
                {
                    errorMessage = "BrataNo configuration file " + Path.GetFileName(path) + " is corrupted.";
                    logger.LogException(typeof(ConfigurationFactory), errorMessage, e);
                    m_exceptionQueue.Enqueue(e);
                    return default(T);
                }
            }
            else
            {
                // errorMessage is set here too even though a usable object is returned, so a
                // non-null message alone does not mean failure.
                errorMessage = "BrataNo configuration file " + Path.GetFileName(path) + " is missing. The application will create a default configuration file.";
                logger.LogError(typeof(ConfigurationFactory), errorMessage);
                configuration = new T();
                configuration.Prepare(logger);
                CreateFolder(ApplicationFolders.ConfigurationFolderPath, logger);

                Serialize(path, configuration);
            }

            return configuration;
        }

        static public ConfigurationBuilder CreateConfiguration(ILogger logger, out string errorMessage)
        {
            errorMessage = null;
            // Clearing the queue first limits it to problems raised from this call onward.
            m_exceptionQueue.Clear();

            ConfigurationBuilder configuration = LoadConfigFile<ConfigurationBuilder>(ApplicationFolders.ConfigurationFilePath, logger, ref errorMessage);

            if (configuration == null)
            {
                return null;
            }

            return configuration;
        }

        static public LanguageData CreateLanguageData(string language, ILogger logger)
        {
            LanguageData languageData = null;
            string customPath = null, defaultPath = null;
            string name = null;
            bool found = false;

            name = LANGUAGE_DEFAULT;
            defaultPath = Path.Combine(ApplicationFolders.LanguageFolderPath, name);

            // A custom file is used only when it exists: for example, language "German" with no
            // German.xml falls back to English.xml.
            if(language != null && language.Equals(string.Empty) == false)
            {
                name = language + LANGUAGE_EXT;
                customPath = Path.Combine(ApplicationFolders.LanguageFolderPath, name);
                found = File.Exists(customPath);
            }

            // When the folder is missing nothing is read and a new LanguageData is used.
            if (Directory.Exists(ApplicationFolders.LanguageFolderPath))
            {
                try
                {
                    languageData = Deserialize(found ? customPath : defaultPath, typeof(LanguageData)) as LanguageData;
                }
                catch (Exception e)
                {
                    logger.LogException(typeof(ConfigurationFactory), "Unable to load language file.", e);
                    m_exceptionQueue.Enqueue(e);
                }
            }

            if (languageData == null)
            {
                languageData = new LanguageData();
            }

            languageData.Prepare(logger);

            CreateFolder(ApplicationFolders.LanguageFolderPath, logger);
            // Writes to the custom path whenever a language was named, even if that file did not
            // exist, so in the German example German.xml is created from the prepared data.
            Serialize(customPath ?? defaultPath, languageData);

            return languageData;
        }

        static private void Serialize(string path, Configurable configuration)
        {
            XmlSerializer serialize = new XmlSerializer(configuration.GetType());

            using (TextWriter textWriter = new StreamWriter(path))
            {
                serialize.Serialize(textWriter, configuration);
                textWriter.Close();
            }
        }

        /// <summary>
        /// FileShare.Read lets other readers open the file at the same time; a root object that is
        /// not Configurable yields null.
        /// </summary>
        static private Configurable Deserialize(string path, Type configurationType)
        {
            Configurable configurable = null;
            XmlSerializer serialize = new XmlSerializer(configurationType);

            using (Stream reader = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                configurable = serialize.Deserialize(reader) as Configurable;
            }

            return configurable;
        }

        /// <summary>
        /// A failure to create the folder is logged and queued rather than thrown.
        /// </summary>
        static private void CreateFolder(string folderPath, ILogger logger)
        {
            if (Directory.Exists(folderPath) == false)
            {
                try
                {
                    Directory.CreateDirectory(folderPath);
                }
                catch (Exception e)
                {
                    logger.LogException(typeof(ConfigurationFactory), "Unable to create configuration folder", e);
                    m_exceptionQueue.Enqueue(e);
                }
            }
        }

        static private Queue<Exception> m_exceptionQueue = new Queue<Exception>();
    }
}
