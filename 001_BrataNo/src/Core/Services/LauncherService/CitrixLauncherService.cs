using System;
using System.Threading.Tasks;
using BrataNo.Core.Common.Wrapper.DataRequest;
using BrataNo.Core.Configuration;
using BrataNo.Core.Logger;

namespace BrataNo.Core.Services.LauncherService
{
    /// <summary>
    /// Implements ICitrixService. None of its three events is raised in this class, so subscribers
    /// receive no success, error or progress notification from it.
    /// </summary>
    public class CitrixLauncherService : ICitrixService
    {
        /// <summary>
        /// Occurs when Citrix launch is successful.
        /// </summary>
        public event EventHandler CitrixLaunchSuccess;

        /// <summary>
        /// Occurs on Citrix launch error.
        /// </summary>
        public event EventHandler CitrixLaunchError;

        /// <summary>
        /// Occurs while Citrix launch is in progress.
        /// </summary>
        public event EventHandler CitrixLaunchProgress;

        /// <summary>
        /// Holds the configuration builder.
        /// </summary>
        private ConfigurationBuilder m_configuration;

        /// <summary>
        /// Holds the logger.
        /// </summary>
        private ILogger m_logger;

        /// <summary>
        /// Initialises the citrix launcher service.
        /// </summary>
        /// <param name="configuration">Holds the configuration builder.</param>
        /// <param name="logger">Holds the logger.</param>
        public CitrixLauncherService(ConfigurationBuilder configuration, ILogger logger)
        {
            // The configuration and logger are stored here but not used by the methods in this
            // class.
            m_configuration = configuration;
            m_logger = logger;
        }
        /// <summary>
        /// Launches an application from Citrix.
        /// </summary>
        /// <param name="request">Contains the resource address and optional launch arguments.</param>
        public void LaunchCitrixResource(JsonCitrixLaunchRequest request)
        {
            // The task body is empty, so the request is not read and callers get no event back.
            Task.Run(() =>
            {
            });
        }

        /// <summary>
        /// Checks whether citrix is installed and available.
        /// </summary>
        public bool IsCitrixInstalled()
        {
            // This returns true on every call without checking the machine.
            return true;
        }
    }
}
