/*
 * Computes, once per process in the static constructor, the per-user folders for configuration,
 * language files and temporary data. All of them sit below LocalApplicationData and are separated
 * by company, product and software version.
 */
using System;
using System.IO;

using BrataNo.Core.Configuration.Product;

namespace BrataNo.Core.Configuration.Folders
{
    static public class ApplicationFolders
    {
        private const string DEFAULT_CONFIGURATION_FOLDER_NAME = "Configuration";
        private const string DEFAULT_CONFIGURATION_NAME = "BrataNoConfig.xml";
        private const string DEFAULT_LANGUAGE_FOLDER_NAME = "Languages";
        private const string DEFAULT_TEMP_FOLDER_NAME = "Temp";

        static ApplicationFolders()
        {
            string appDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            // For example %LOCALAPPDATA%\<Company>\<Product>\<Version>\Configuration, so a new
            // SoftwareVersion starts with a new folder and a new file.
            ConfigurationFolderPath = Path.Combine(appDataFolder, ProductInformation.CompanyName, ProductInformation.ProductName, ProductInformation.SoftwareVersion, DEFAULT_CONFIGURATION_FOLDER_NAME);
            ConfigurationFileName = DEFAULT_CONFIGURATION_NAME;
            LanguageFolderPath = Path.Combine(ConfigurationFolderPath, DEFAULT_LANGUAGE_FOLDER_NAME);
            ApplicationTempFolder = Path.Combine(appDataFolder, ProductInformation.CompanyName, ProductInformation.ProductName, ProductInformation.SoftwareVersion, DEFAULT_TEMP_FOLDER_NAME);
        }

        static public string ConfigurationFolderPath { get; private set; }
        static public string ConfigurationFileName { get; private set; }
        /// <summary>
        /// Rebuilt from the two stored parts on each access.
        /// </summary>
        static public string ConfigurationFilePath
        {
            get { return Path.Combine(ConfigurationFolderPath, ConfigurationFileName); }
        }
        static public string LanguageFolderPath { get; private set; }
        /// <summary>
        /// Unlike the other properties this setter is public, so any code can redirect the temp
        /// folder.
        /// </summary>
        static public string ApplicationTempFolder { get; set; }
    }
}
