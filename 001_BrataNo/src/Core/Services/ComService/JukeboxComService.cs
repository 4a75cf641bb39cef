using System;
using System.Diagnostics;
using System.Threading.Tasks;
using BrataNo.Core.Common.Wrapper.DataRequest;
using BrataNo.Core.Configuration;
using BrataNo.Core.Logger;
using Utilities.Http;

namespace BrataNo.Core.Services.ComService
{
    /// <summary>
    /// Runs a Cloudpaging launch: for each dependency and then the main application it downloads
    /// the token file from the hub and runs the request's launch agent with its launch command on it.
    /// </summary>
    public class JukeboxComService : IComService
    {
        public event EventHandler MainApplicationAdded;
        public event EventHandler MachineInfoGathered;
        public event EventHandler DependenciesLaunched;
        public event EventHandler TokenFileDownloaded;
        public event EventHandler LaunchError;

        public JukeboxComService(ConfigurationBuilder configuration, ILogger logger)
        {
            Configuration = configuration;
            Logger = logger;
        }

        protected ConfigurationBuilder Configuration { get; private set; }

        protected ILogger Logger { get; private set; }

        public void InitialiseService()
        {
        }

        public void DisposeService()
        {
        }

        public void ExecuteCloudpagingLaunchRequest(JsonVirtualLaunchRequest request, JsonDeviceInfo deviceInfo)
        {
            Task.Run(async () =>
            {
                try
                {
                    var parameters = request.RequestBody.Parameters;
                    var hubClient = new HubHttpClient(Configuration, Logger);
                    Raise(MachineInfoGathered);

                    foreach (var dependency in parameters.Dependencies ?? new JsonLaunchDependency[0])
                    {
                        Logger.LogInformation(this, "Launching dependency " + dependency.ApplicationGuid);
                        if (!await Launch(hubClient, dependency.LaunchUrl, dependency.LaunchData, deviceInfo, true, dependency.LaunchAgent, dependency.LaunchCommand))
                        {
                            Raise(LaunchError);
                            return;
                        }
                    }
                    Raise(DependenciesLaunched);

                    if (!await Launch(hubClient, parameters.LaunchUrl, parameters.LaunchData, deviceInfo, false, parameters.LaunchAgent, parameters.LaunchCommand))
                    {
                        Raise(LaunchError);
                        return;
                    }
                    Raise(MainApplicationAdded);
                }
                catch (Exception ex)
                {
                    Logger.LogException(this, "Exception caught while executing the Cloudpaging launch.", ex);
                    Raise(LaunchError);
                }
            });
        }

        /// <summary>
        /// False when the hub gives no token file. The main application's download is reported
        /// with TokenFileDownloaded before its launch agent starts.
        /// </summary>
        private async Task<bool> Launch(HubHttpClient hubClient, string launchUrl, JsonLaunchData launchData, JsonDeviceInfo deviceInfo, bool prerequisite,
            string launchAgent, string launchCommand)
        {
            var token = await hubClient.DownloadTokenFile(launchUrl, launchData, deviceInfo, prerequisite);
            if (token == null || string.IsNullOrEmpty(token.TokenFilePath))
            {
                Logger.LogError(this, "No token file for " + launchData?.LicenseGuid);
                return false;
            }
            if (!prerequisite)
            {
                Raise(TokenFileDownloaded);
            }
            Logger.LogInformation(this, "Running " + launchAgent + " " + launchCommand + " on " + token.TokenFilePath);
            Process.Start(new ProcessStartInfo(launchAgent, launchCommand + " \"" + token.TokenFilePath + "\"") { UseShellExecute = false });
            return true;
        }

        private void Raise(EventHandler handler)
        {
            handler?.Invoke(this, EventArgs.Empty);
        }
    }
}
