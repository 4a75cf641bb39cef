using System;
using System.Collections.Generic;
using BrataNo.Core.Common.CommonTypes.SessionValidation;
using BrataNo.Core.Common.Wrapper.DataRequest;




namespace BrataNo.Core.Services
{
    /// <summary>
    /// Session validation. Before calling ValidateSession, a caller must gather the full-path
    /// executables, the SCCM application list and the Citrix and WVD info along with the session
    /// data.
    /// </summary>
    public interface IVerificationService
    {
        /// <summary>
        /// Occurs when the session validation is done.
        /// </summary>
        event EventHandler<SessionValidationEventArgs> SessionValidated;

        /// <summary>
        /// Occurs when machine info is gathered from user's machine.
        /// </summary>
        event EventHandler<DeviceInfoGatheredEventArgs> DeviceInfoGathered;

        /// <summary>
        /// Occurs when validation server does not give timely response.
        /// </summary>
        event EventHandler<SessionValidationEventArgs> SessionValidationError;

        /// <summary>
        /// Gathers session and configuration url depending on validating configuration object, creates validation data and sends data to validation url to check if the session is valid.
        /// </summary>
        /// <param name="sessionId">id of user's session</param>
        /// <param name="returUrl">return url for validation query.</param>
        /// <param name="configurationUrl">url of the validation configuration</param>
        bool ValidateSession(string sessionId, string returUrl, string configurationUrl, List<string> fullpathExes, List<string> sccmAvailableApplications, JsonCitrixInfo jsonCitrixInfo, JsonWvdInfo wvdInfo);
        
        /// <summary>
        /// Takes the exception and the return URL separately from ValidateSession, so an error can
        /// be reported against that URL.
        /// </summary>
        void PrepareValidationError(Exception e, string returnUrl);
    }
}
