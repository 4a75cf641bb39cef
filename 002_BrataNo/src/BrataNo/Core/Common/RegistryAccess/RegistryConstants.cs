/*
 * Supplies fixed registry key paths and value names as static read-only properties, each returning
 * a string literal. Key paths are full paths under a hive and value names are entries read under
 * such a key. Both kinds are mixed in one class, so a caller has to pair a path with a name, the
 * two arguments that RegistryReader.ReadFromRegistry takes. This class states which names belong
 * under which key only for the ElmerixHubKey group.
 */
using System;
using Microsoft.Win32;

namespace BrataNo.Core.Common.RegistryAccess
{
    public class RegistryConstants
    {
        /* Hive */
        public static string CitrixRegistryRootDazzle { get { return "Software\\Citrix\\Dazzle"; } }
        /// <summary>
        /// Key path through WOW6432Node, the branch where a 64-bit Windows keeps the 32-bit entries
        /// of HKLM\Software; it names that branch explicitly whatever registry view is used to open
        /// it.
        /// </summary>
        public static string CitrixRegistryRootDazzle32 { get { return "Software\\WOW6432Node\\Citrix\\Dazzle"; } }

        /* Citrix */
        public static String CitrixSelfServicePath { get { return "InstallDir"; } }
        /// <summary>
        /// These are value names, not key paths: they carry no hive or key and must be combined
        /// with a key path by the caller.
        /// </summary>
        public static String CitrixVersion { get { return "Version"; } }
        public static String CitrixSelfServiceLauncher { get { return "Launcher"; } }
        /// <summary>
        /// A full key path written as a verbatim string; its single backslashes equal the doubled
        /// ones in the escaped literals above, unlike the neighbouring value names.
        /// </summary>
        public static String CitrixAllServers { get { return @"Software\Citrix\Dazzle\Sites"; } }
        public static String CitrixServerSessionUrl { get { return "sessionUrl"; } }
        public static String CitrixServerResourcesUrl { get { return "resourcesUrl"; } }
        public static String CitrixServerTokenServiceUrl { get { return "tokenServiceUrl"; } }
        public static String CitrixServerTokenValidationUrl { get { return "tokenValidationUrl"; } }
        public static String CitrixServerLastRefreshTime { get { return "LastRefreshTime"; } }

        /// <summary>
        /// Value names for which this class gives no key path.
        /// </summary>
        public static String CitrixAppRefreshTimeout { get { return "CitrixAppRefreshTimeout"; } }
        public static String CitrixWaitForCitrixAuth { get { return "WaitForCitrixAuth"; } }
        public static String CitrixInitialRefreshMinMs { get { return "InitialRefreshMinMs"; } }
        public static String CitrixInitialRefreshMaxMs { get { return "InitialRefreshMaxMs"; } }
        public static String UseARPDelay { get { return "UseARPDelay"; } }


        /// <summary>
        /// Both are key paths, and ElmerixHubKey is a subkey of ElmerixRegistryRoot, so renaming
        /// the root means changing both literals.
        /// </summary>
        public static String ElmerixRegistryRoot { get { return @"Software\Elmerix"; } }
        public static String ElmerixHubKey { get { return @"Software\Elmerix\Hub"; } }



        /// <summary>
        /// The following entries are value names used together with ElmerixHubKey.
        /// </summary>
        public static String SVORUO { get { return "SVORUO"; } }
        public static String SVOROS { get { return "SVOROS"; } }
        public static String BaseUrl { get { return "BaseUrl"; } }
        public static String InstitutionId { get { return "InstitutionId"; } }
        public static String InstallDir { get { return "InstallDir"; } }
        public static String MessageFormat { get { return "MessageFormat"; } }
        public static String Version { get { return "Version"; } }

        /* Windows ID Registry Location */
        public static String WindowsId { get { return "S2WindowsId"; } }
        /// <summary>
        /// Key path that pairs with the WindowsId value name declared just above it.
        /// </summary>
        public static String ElmerixWindowsIdKey { get { return @"Software\Microsoft\Windows\CurrentVersion"; } }

        /* BrataNoCore */
        public static String ShowInitializationSplash { get { return "ShowInitializationSplash"; } }
        /// <summary>
        /// Value names for which this class gives no key path and no rule for how their data is
        /// read.
        /// </summary>
        public static String IgnoreSCCM { get { return "IgnoreSCCM"; } }

        public static String IgnoreCitrix { get { return "IgnoreCitrix"; } }

        public static String DisableUpdateChecks { get { return "DisableUpdateChecks"; } }

        public static String DisablePreDeploy { get { return "DisablePreDeploy"; } }
        

        /* StreamingCore */
        public static String StreamingCoreSettingsKey { get { return @"SOFTWARE\Endeavors Technologies\StreamingCore\Settings"; } }
        /// <summary>
        /// AppEvent and Driver are subkeys of StreamingCoreSettingsKey and each repeats the full
        /// path; the four names that follow are value names.
        /// </summary>
        public static String StreamingCoreAppEventKey { get { return @"SOFTWARE\Endeavors Technologies\StreamingCore\Settings\AppEvent"; } }
        public static String StreamingCoreDriverKey { get { return @"SOFTWARE\Endeavors Technologies\StreamingCore\Settings\Driver"; } }
        public static String StreamingCoreDisableLocalPagingProperty { get { return @"DisableLocalPaging"; } }
        public static String StreamingCoreAllowLocalSystemProperty { get { return @"AllowLocalSystem"; } }
        public static String StreamingCorePhysicalLayerModeProperty { get { return @"PhysicalLayerMode"; } }
        public static String IgnoreCertificateErrors { get { return @"IgnoreCertificateErrors"; } }

        /// <summary>
        /// The value name is spelled IgnoreWVD while the property differs in case; registry names
        /// compare case-insensitively, so both spellings match the same value.
        /// </summary>
        public static String IgnoreWvd { get { return @"IgnoreWVD"; } }
    }
}
