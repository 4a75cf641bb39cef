using BrataNo.Core.Common.Wrapper.DataRequest;
using BrataNo.Core.Common.CommonTypes.SessionValidation;
using BrataNo.Core.CommonTypes.DataRequest;
using System;
using System.Threading.Tasks;
using BrataNo.Core.Common.CommonTypes.Versioning;
using Services;


namespace BrataNo.Core.Services
{
    /// <summary>
    /// Takes requests from the message server or from manual input and dispatches each one to a
    /// typed event. It also fetches validation configuration and versioning data. Nearly every
    /// result is delivered by event rather than returned. Only GetValidationConfiguration gives
    /// back a Task, and it reports its result through ValidationConfigurationAquired or
    /// ValidationConfigurationRequestError.
    /// </summary>
    public interface IRequestService : IService
    {
        /// <summary>
        /// There is one event per concrete request type, and each handler receives the parsed
        /// request in DataRequestEventArgs&lt;T&gt;. A new request type needs its own event here.
        /// Input that matches no type raises UnknownMessageFormatReceived instead.
        /// </summary>
        event EventHandler<DataRequestEventArgs<JsonCitrixLaunchRequest>> CitrixLaunchRequestReceived;
        event EventHandler<DataRequestEventArgs<JsonVirtualLaunchRequest>> VirtualLaunchRequestReceived;
        event EventHandler<DataRequestEventArgs<JsonSccmLaunchRequest>> SccmLaunchRequestReceived;
        event EventHandler<DataRequestEventArgs<JsonLocalLaunchRequest>> LocalLaunchRequestReceived;
        event EventHandler<DataRequestEventArgs<JsonValidateRequest>> ValidateRequestReceived;
        event EventHandler<DataRequestEventArgs<JsonRetrieveMessageRequest>> RetrieveMessageRequestReceived;
        event EventHandler<DataRequestEventArgs<JsonProtocolLaunchRequest>> ProtocolLaunchRequestReceived;
        event EventHandler<DataRequestEventArgs<JsonParallelsRdpLaunchRequest>> ParallelsRdpLaunchRequestReceived;
		event EventHandler<DataRequestEventArgs<JsonRemoteDesktopRdpLaunchRequest>> RemoteDesktopRdpLaunchRequestReceived;


        /// <summary>
        /// Occurs when unknown message format is received from Message server.
        /// </summary>
        event EventHandler UnknownMessageFormatReceived;

        // Session validation events 

        /// <summary>
        /// Occurs when validation data has been sucessfully delivered to validation URL.
        /// </summary>
        event EventHandler<SessionValidationEventArgs> ValidationDataSent;
        /// <summary>
        /// Occurs when .cloudpaging token file is downloaded from message server.
        /// </summary>
        event EventHandler<TokenFileDownloadedEventArgs> TokenFileDownloaded;

        /// <summary>
        /// Occurs when there has been an error during data request processing.
        /// </summary>
        event EventHandler DataRequestError;
        /// <summary>
        /// Occurs when there has been a warning during data request processing.
        /// </summary>
        event EventHandler DataRequestWarning;
        /// <summary>
        /// Occurs when coniguration data has been sucessfully retrieved from configuration URL.
        /// </summary>
        event EventHandler<ValidationConfigurationAquiredEventArgs> ValidationConfigurationAquired;
        /// <summary>
        /// Occurs when there has been an error during retrieving configuration file from remote validation URL.
        /// </summary>
        event EventHandler ValidationConfigurationRequestError;

        // Versioning events
         /// <summary>
        /// Occurs when versioning file is successfully retrieved from venodor's servers.
        /// </summary>
        event EventHandler<VersioningDataAquiredEventArgs> VersioningDataAquired;

        /// <summary>
        /// Occurs port assignment fails because there are no ports availible.
        /// </summary>
        event EventHandler PortAssignmentFailed;

        /// <summary>
        /// Starts monitoring of message server indefinite number of times.
        /// </summary>
        void StartRequestMonitor();

        /// <summary>
        /// Stops request monitor if it is running.
        /// </summary>
        void StopRequestMonitor();

        /// <summary>
        /// Retrieves the configuration used to send sensible data to Validation server.
        /// </summary>
        /// <param name="configurationUrl">Configuration url to retrieve configuration file from.</param>
        Task GetValidationConfiguration(string configurationUrl);

        /// <summary>
        /// Sends validation reqeust to Validation server.
        /// </summary>
        /// <param name="validationUri">Url to send the request to.</param>
        /// <param name="validationData">JSON data to be sent to validation server.</param>
        void SendValidationData(Uri validationUri, JsonOutgoingRequest validationData);

        /// <summary>
        /// Retrieves the versioning file from VC.
        /// </summary>
        /// <param name="skipLauncherInstaller">Flag that indicates if the launcher installation step should be skipped.</param>
        void GetVersioningData(bool skipLauncherInstaller);

        /// <summary>
        /// Processes the request that has been manually sent. 
        /// </summary>
        /// <param name="request">Request to be processed.</param>
        void ProcessManualRequest(string request);

        /// <summary>
        /// Processes the message that was retrieved from message server.
        /// </summary>
        /// <param name="message">Retrieved message from message server.</param>
        void ProcessRetrievedMessage(string message);
    }


}
