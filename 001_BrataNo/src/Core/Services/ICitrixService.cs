using System;
using BrataNo.Core.Common.Wrapper.DataRequest;

namespace BrataNo.Core.Services
{
    /// <summary>
    /// Citrix launch operations. LaunchCitrixResource returns void, so its outcome arrives only
    /// through the three events below.
    /// </summary>
    public interface ICitrixService
    {
        event EventHandler CitrixLaunchSuccess;

        event EventHandler CitrixLaunchError;

        event EventHandler CitrixLaunchProgress;

        /// <summary>
        /// Checks if Citrix Receiver is installed on user's machine.
        /// </summary>
        /// <returns>True if Citrix Receiver is installed, false otherwise.</returns>
        bool IsCitrixInstalled();

        /// <summary>
        /// Prepares .ica file for resource laucnhing and repares manual .ica file save if user does not have Citrix Receiver Installed
        /// </summary>
        /// <param name="request">Launch request.</param>
        void LaunchCitrixResource(JsonCitrixLaunchRequest request);
    }
}
