using System;
using System.Threading.Tasks;
using BrataNo.Core.Common.RegistryAccess;
using BrataNo.Core.Configuration;
using BrataNo.Core.Configuration.Language;
using BrataNo.Core.Logger;
using S2Updater.Common.Types;
using Utilities.Http;

namespace S2Updater.Web
{
    /// <summary>
    /// Asks the hub for the client's latest version and downloads its package. ContinueWithUpdate
    /// stays true until the check finds that there is nothing to update, so that the updater keeps
    /// its window while the check runs and while an error is shown.
    /// </summary>
    public class WebStream : IDisposable
    {
        private readonly ConfigurationBuilder m_configuration;
        private readonly string m_downloadPath;
        private readonly ILogger m_logger;
        private readonly LanguageData m_languageData;
        private HttpClientWithProgress m_downloader;
        private string m_downloadLink;

        public event EventHandler UpdateDownloadComplete;
        public event EventHandler<ProgressEventArgs> UpdateDownloadProgressChanged;
        public event EventHandler<ProgressErrorEventArgs> UpdateDownloadProgressErrorChanged;

        public WebStream(ConfigurationBuilder configuration, string downloadPath, ILogger logger, LanguageData languageData)
        {
            m_configuration = configuration;
            m_downloadPath = downloadPath;
            m_logger = logger;
            m_languageData = languageData;
            ContinueWithUpdate = true;
        }

        /// <summary>
        /// The client version the hub offers.
        /// </summary>
        public string Version { get; private set; }

        public bool ContinueWithUpdate { get; private set; }

        /// <summary>
        /// True when the hub offers a client newer than the registry's Version.
        /// </summary>
        public async Task<bool> CheckForUpdates()
        {
            try
            {
                var versioning = await new HubHttpClient(m_configuration, m_logger).GetVersioningData();
                if (versioning != null && !versioning.InstitutionIdExists)
                {
                    m_logger.LogInformation(this, "No institution, nothing to update.");
                    ContinueWithUpdate = false;
                    return false;
                }
                var client = versioning?.Response?.ResponseData?.AppManager;
                if (client == null || string.IsNullOrEmpty(client.LatestVersion))
                {
                    ReportError(m_languageData.InvalidUpdateServerResponse);
                    return false;
                }
                Version = client.LatestVersion;
                m_downloadLink = Environment.Is64BitOperatingSystem ? client.Links.Link64 : client.Links.Link86;
                string installed = RegistryReader.ReadFromRegistry(RegistryConstants.ElmerixRegistryRoot, RegistryConstants.Version);
                m_logger.LogInformation(this, "Installed client " + installed + ", latest " + Version);
                if (!string.IsNullOrEmpty(installed) && new Version(installed) >= new Version(Version))
                {
                    ContinueWithUpdate = false;
                    return false;
                }
                return true;
            }
            catch (Exception e)
            {
                m_logger.LogException(this, "Checking for updates failed.", e);
                ReportError(m_languageData.InvalidUpdateResponse);
                return false;
            }
        }

        public async Task DownloadUpdate()
        {
            try
            {
                m_downloader = new HttpClientWithProgress(m_downloadLink, m_downloadPath);
                m_downloader.ProgressChanged += (sender, e) =>
                    UpdateDownloadProgressChanged?.Invoke(this, new ProgressEventArgs { ProgressValue = Convert.ToInt32(e.ProgressPercentage ?? 0) });
                m_downloader.DownloadCompleted += () => UpdateDownloadComplete?.Invoke(this, EventArgs.Empty);
                await m_downloader.StartDownload();
            }
            catch (Exception e)
            {
                m_logger.LogException(this, "Downloading the update failed.", e);
                ReportError(m_languageData.InvalidDownloadPackageStage);
            }
        }

        private void ReportError(string text)
        {
            UpdateDownloadProgressErrorChanged?.Invoke(this, new ProgressErrorEventArgs { ProgressError = text });
        }

        public void Dispose()
        {
            m_downloader?.Dispose();
            m_downloader = null;
        }
    }
}
