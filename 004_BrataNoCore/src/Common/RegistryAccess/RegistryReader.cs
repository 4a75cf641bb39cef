/*
 * Holds the registry key paths and value names used across the program, and reads string values
 * from the registry. ReadFromRegistry checks several places and returns the first non-null value.
 * On 64-bit Windows the order is HKLM 64-bit view, HKCU 64-bit view, HKLM 32-bit view, then HKCU
 * 32-bit view, with ReadFromView fixing the HKLM-before-HKCU order inside each view. Read does the
 * actual open and lookup. GetAllProperties and GetAllCurrentUserSubkeys skip that fallback and
 * open a single hive in the process's own view.
 */
using Microsoft.Win32;
using System;

namespace BrataNo.Core.Common.RegistryAccess
{
    /// <summary>
    /// Every member is an expression-bodied static property, so each call returns the same literal,
    /// and key paths are relative to whichever hive the caller opens.
    /// </summary>
    public class RegistryConstants
    {
        public static string CitrixRegistryRootDazzle => @"Software\Citrix\Dazzle";
        /// <summary>
        /// This variant writes the WOW6432Node branch into the path itself instead of selecting it
        /// through RegistryView.
        /// </summary>
        public static string CitrixRegistryRootDazzle32 => @"Software\WOW6432Node\Citrix\Dazzle";
        public static string CitrixSelfServicePath => @"InstallDir";
        public static string CitrixVersion => @"Version";
        public static string CitrixSelfServiceLauncher => @"Launcher";
        public static string CitrixAllServers => @"Software\Citrix\Dazzle\Sites";
        public static string CitrixServerSessionUrl => @"sessionUrl";
        public static string CitrixServerResourcesUrl => @"resourcesUrl";
        public static string CitrixServerTokenServiceUrl => @"tokenServiceUrl";
        public static string CitrixServerTokenValidationUrl => @"tokenValidationUrl";
        public static string CitrixServerLastRefreshTime => @"LastRefreshTime";
        public static string CitrixAppRefreshTimeout => @"CitrixAppRefreshTimeout";
        public static string CitrixWaitForCitrixAuth => @"WaitForCitrixAuth";
        public static string CitrixInitialRefreshMinMs => @"InitialRefreshMinMs";
        public static string CitrixInitialRefreshMaxMs => @"InitialRefreshMaxMs";
        public static string UseARPDelay => @"UseARPDelay";
        public static string ElmerixRegistryRoot => @"Software\Elmerix";
        public static string ElmerixHubKey => @"Software\Elmerix\Hub";
        public static string SVORUO => @"SVORUO";
        public static string SVOROS => @"SVOROS";
        public static string BaseUrl => @"BaseUrl";
        public static string InstitutionId => @"InstitutionId";
        public static string InstallDir => @"InstallDir";
        public static string MessageFormat => @"MessageFormat";
        public static string Version => @"Version";
        public static string WindowsId => @"S2WindowsId";
        public static string ElmerixWindowsIdKey => @"Software\Microsoft\Windows\CurrentVersion";
        public static string ShowInitializationSplash => @"ShowInitializationSplash";
        public static string IgnoreSCCM => @"IgnoreSCCM";
        public static string IgnoreCitrix => @"IgnoreCitrix";
        public static string DisableUpdateChecks => @"DisableUpdateChecks";
        public static string DisablePreDeploy => @"DisablePreDeploy";

        /// <summary>
        /// Registry key names are case-insensitive, so the upper-case SOFTWARE here names the same
        /// root as the Software paths above.
        /// </summary>
        public static string StreamingCoreSettingsKey => @"SOFTWARE\Endeavors Technologies\StreamingCore\Settings";
        public static string StreamingCoreAppEventKey => @"SOFTWARE\Endeavors Technologies\StreamingCore\Settings\AppEvent";
        public static string StreamingCoreDriverKey => @"SOFTWARE\Endeavors Technologies\StreamingCore\Settings\Driver";

        public static string StreamingCoreDisableLocalPagingProperty => @"DisableLocalPaging";
        public static string StreamingCoreAllowLocalSystemProperty => @"AllowLocalSystem";
        public static string StreamingCorePhysicalLayerModeProperty => @"PhysicalLayerMode";
        public static string IgnoreCertificateErrors => @"IgnoreCertificateErrors";
        public static string IgnoreWvd => @"IgnoreWVD";
    }

    public class RegistryReader
    {
        /// <summary>
        /// Example on 64-bit Windows: a value present only under HKCU in the 32-bit view misses
        /// three reads (HKLM64, HKCU64, HKLM32) and is found on the fourth. A value that exists but
        /// holds an empty string returns "" and stops the search, because only null moves on to the
        /// next place.
        /// </summary>
        public static string ReadFromRegistry(string key, string value)
        {
            string result = null;
            if (Environment.Is64BitOperatingSystem)
            {
                result = ReadFromView(RegistryView.Registry64, key, value);
                if (result != null)
                {
                    return result;
                }

                // The 32-bit view's result is returned as it is, so null here means the value was
                // found in none of the four places.
                return ReadFromView(RegistryView.Registry32, key, value);
            }
            else
            {
                // A 32-bit OS has only one registry view, so the two-view fallback does not apply.
                return ReadFromView(RegistryView.Default, key, value);
            }
        }

        /// <summary>
        /// Returns null when the HKLM key does not exist and an empty array when it exists but
        /// holds no values. HKCU and the other view are never consulted.
        /// </summary>
        public static string[] GetAllProperties(string key)
        {
            using(RegistryKey rk = Registry.LocalMachine.OpenSubKey(key))
            {
                return rk?.GetValueNames();
            }
        }

        /// <summary>
        /// Same pattern against HKCU: null for a missing key, otherwise the names of its direct
        /// subkeys only.
        /// </summary>
        public static string[] GetAllCurrentUserSubkeys(string key)
        {
            using(RegistryKey rk = Registry.CurrentUser.OpenSubKey(key))
            {
                return rk?.GetSubKeyNames();
            }
        }

        /// <summary>
        /// Within one view, an HKLM value always shadows an HKCU value of the same name.
        /// </summary>
        private static string ReadFromView(RegistryView view, string key, string property)
        {
            string result = Read(RegistryHive.LocalMachine, view, key, property);
            if (result != null)
            {
                return result;
            }

            result = Read(RegistryHive.CurrentUser, view, key, property);

            return result;
        }

        /// <summary>
        /// Non-string data is converted with ToString, so a DWORD of 1 comes back as "1". That lets
        /// callers such as SendData compare it against "1". Exceptions from opening keys are not
        /// caught here and reach the caller.
        /// </summary>
        private static string Read(RegistryHive root, RegistryView view, string key, string property)
        {
            using(RegistryKey baseKey = RegistryKey.OpenBaseKey(root, view))
            {
                if (baseKey != null)
                {
                    using(RegistryKey rk = baseKey.OpenSubKey(key))
                    {
                        if (rk != null)
                        {
                            object value = rk.GetValue(property);
                            if (value != null)
                            {
                                return value.ToString();
                            }
                        }
                    }
                }
                return null;
            }
        }
    }
}
