using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using BrataNo.Core.Common.Wrapper.DataRequest;
using BrataNo.Core.Configuration;
using BrataNo.Core.Logger;
using BrataNo.Core.WinService;
using Microsoft.Win32;

namespace BrataNo.Core.Services
{
    /// <summary>
    /// What the VMware and Parallels services share about their third-party client: its
    /// installation as Windows lists it under Uninstall, its version rule, its install through the
    /// service and the opening of a protocol message with the client registered for its scheme.
    /// </summary>
    public abstract class ThirdPartyClientService
    {
        private static readonly string[] UninstallKeys =
        {
            @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall",
            @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall"
        };

        private readonly string m_displayName;

        protected ThirdPartyClientService(ConfigurationBuilder configuration, ILogger logger, string displayName)
        {
            Configuration = configuration;
            Logger = logger;
            m_displayName = displayName;
        }

        protected ConfigurationBuilder Configuration { get; private set; }

        protected ILogger Logger { get; private set; }

        public bool IsLauncherInstalled()
        {
            return InstalledVersion(out _) != null;
        }

        /// <summary>
        /// Installed at a version no lower than the hub's minimum.
        /// </summary>
        public bool IsUpToDate(JsonUpgradeAppData versioningData)
        {
            string installedVersion = InstalledVersion(out _);
            return installedVersion != null && new Version(installedVersion) >= new Version(versioningData.MinimumVersion);
        }

        /// <summary>
        /// The version and install folder of the first installed product whose display name starts
        /// with the client's name; null when there is none.
        /// </summary>
        protected string InstalledVersion(out string installLocation)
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
                            if ((product?.GetValue("DisplayName") as string)?.StartsWith(m_displayName, StringComparison.OrdinalIgnoreCase) == true)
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
        /// Unless the client is up to date, downloads the installer for this OS and has the service install it; completed gets
        /// msiexec's code (0 done, positive: restart needed) or a negative one on any failure.
        /// </summary>
        protected void InstallInBackground(JsonUpgradeAppData versioningData, Func<AAWinService, string, int> install, Action<int> completed)
        {
            Task.Run(async () =>
            {
                int exitCode = -1;
                try
                {
                    if (IsUpToDate(versioningData))
                    {
                        Logger.LogInformation(this, m_displayName + " is installed and up to date.");
                        exitCode = 0;
                    }
                    else
                    {
                        Logger.LogInformation(this, "Installing or updating " + m_displayName);
                        string link = Environment.Is64BitOperatingSystem ? versioningData.Links.Link64 : versioningData.Links.Link86;
                        string installer = Path.Combine(Path.GetTempPath(), link.Substring(link.LastIndexOf('/') + 1));
                        using (var client = new Utilities.Http.HttpClientWithProgress())
                        {
                            await client.StartDownload(link, installer);
                        }
                        using (var service = new AAWinService())
                        {
                            exitCode = install(service, installer);
                        }
                        Logger.LogInformation(this, m_displayName + " installation ended with " + exitCode);
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(this, "Exception caught while installing " + m_displayName, ex);
                }
                completed(exitCode);
            });
        }

        /// <summary>
        /// Opens the request's message with the client Windows registers for its scheme.
        /// </summary>
        protected void OpenProtocolMessage(JsonProtocolLaunchRequest request, EventHandler progress, EventHandler success, EventHandler error)
        {
            Raise(progress);
            try
            {
                Process.Start(new ProcessStartInfo(request.RequestBody.Parameters.Message) { UseShellExecute = true });
                Raise(success);
            }
            catch (Exception ex)
            {
                Logger.LogException(this, "Exception caught while opening the " + m_displayName + " resource.", ex);
                Raise(error);
            }
        }

        protected void Raise(EventHandler handler)
        {
            handler?.Invoke(this, EventArgs.Empty);
        }
    }
}
