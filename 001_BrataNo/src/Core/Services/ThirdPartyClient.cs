using System;
using System.IO;
using System.Threading.Tasks;
using BrataNo.Core.Common.Wrapper.DataRequest;
using Microsoft.Win32;

namespace BrataNo.Core.Services
{
    /// <summary>
    /// What the VMware and Parallels services share about a third-party client: its installation
    /// as Windows lists it under Uninstall, its version rule and its installer download.
    /// </summary>
    internal static class ThirdPartyClient
    {
        private static readonly string[] UninstallKeys =
        {
            @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall",
            @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall"
        };

        /// <summary>
        /// The version and install folder of the first installed product whose display name starts
        /// with displayName; null when there is none.
        /// </summary>
        public static string InstalledVersion(string displayName, out string installLocation)
        {
            installLocation = null;
            foreach (string uninstallKey in UninstallKeys)
            {
                using (RegistryKey products = Registry.LocalMachine.OpenSubKey(uninstallKey))
                {
                    foreach (string productCode in products?.GetSubKeyNames() ?? new string[0])
                    {
                        using (RegistryKey product = products.OpenSubKey(productCode))
                        {
                            if ((product?.GetValue("DisplayName") as string)?.StartsWith(displayName, StringComparison.OrdinalIgnoreCase) == true)
                            {
                                installLocation = product.GetValue("InstallLocation") as string;
                                return product.GetValue("DisplayVersion") as string;
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Installed at a version no lower than the hub's minimum.
        /// </summary>
        public static bool IsUpToDate(string installedVersion, JsonUpgradeAppData versioningData)
        {
            return installedVersion != null && new Version(installedVersion) >= new Version(versioningData.MinimumVersion);
        }

        /// <summary>
        /// Downloads the installer for this OS to the temp folder; null when there is no link.
        /// </summary>
        public static async Task<string> DownloadInstaller(JsonUpgradeAppData versioningData)
        {
            string link = Environment.Is64BitOperatingSystem ? versioningData.Links.Link64 : versioningData.Links.Link86;
            if (string.IsNullOrEmpty(link))
            {
                return null;
            }
            string installerPath = Path.Combine(Path.GetTempPath(), link.Substring(link.LastIndexOf('/') + 1));
            using (var client = new Utilities.Http.HttpClientWithProgress())
            {
                await client.StartDownload(link, installerPath);
            }
            return File.Exists(installerPath) ? installerPath : null;
        }
    }
}
