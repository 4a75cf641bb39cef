/*
 * Receives Base64 AES-encrypted JSON requests, either from the socket RequestMonitor or passed in
 * directly, then decrypts and deserializes them. It raises one typed event per recognized request
 * kind. It also talks to the validation server: it posts encrypted validation results and fetches
 * versioning data and validation configuration through HubHttpClient. Outcomes reach callers only
 * through events, not return values. The constructor wires up the monitor's events,
 * StartRequestMonitor begins listening and DisposeService unhooks them. Incoming and outgoing
 * messages use the same fixed AES key bytes and JsonSerializer, so both ends must agree on them.
 */
using System;
using System.Collections.Generic;
using System.Text;
using BrataNo.Core.Services.DataRequestService.Monitor;
using BrataNo.Core.Configuration;
using BrataNo.Core.Common.Wrapper.DataRequest;
using BrataNo.Core.Logger;
using BrataNo.Core.Common.Crypto;
using Utilities.Json;
using System.Net.Http;
using Utilities.Http;
using BrataNo.Core.CommonTypes.DataRequest;
using BrataNo.Core.Common.CommonTypes.SessionValidation;
using BrataNo.Core.Common.CommonTypes.Versioning;
using System.Threading.Tasks;
using BrataNo.Core.Common.CommonTypes.Generic;
using BrataNo.Core.WinService;

namespace BrataNo.Core.Services.DataRequestService
{
    public class DataRequestService : BaseService, IRequestService
    {
        #region Constants

        /// <summary>
        /// Form field name under which the Base64 ciphertext is posted to the validation server.
        /// </summary>
        private const string Message = "message";
        /// <summary>
        /// Result value that marks success; it is compared with string.Equals, which is ordinal and
        /// case-sensitive, so "Success" would not match.
        /// </summary>
        private const string ResponseSuccess = "success";

        #endregion

        #region Events

        /// <summary>
        /// ProcessEncryptedMessage raises one of these events for each request type it recognizes,
        /// synchronously on the thread that processed the message.
        /// </summary>
        public event EventHandler<DataRequestEventArgs<JsonVirtualLaunchRequest>>   VirtualLaunchRequestReceived;
        public event EventHandler<DataRequestEventArgs<JsonCitrixLaunchRequest>>    CitrixLaunchRequestReceived;
        public event EventHandler<DataRequestEventArgs<JsonSccmLaunchRequest>>      SccmLaunchRequestReceived;
        public event EventHandler<DataRequestEventArgs<JsonLocalLaunchRequest>>     LocalLaunchRequestReceived;
        public event EventHandler<DataRequestEventArgs<JsonValidateRequest>>        ValidateRequestReceived;
        public event EventHandler<DataRequestEventArgs<JsonRetrieveMessageRequest>> RetrieveMessageRequestReceived;
        public event EventHandler<DataRequestEventArgs<JsonProtocolLaunchRequest>>  ProtocolLaunchRequestReceived;
        public event EventHandler<DataRequestEventArgs<JsonParallelsRdpLaunchRequest>> ParallelsRdpLaunchRequestReceived;
        public event EventHandler<DataRequestEventArgs<JsonRemoteDesktopRdpLaunchRequest>> RemoteDesktopRdpLaunchRequestReceived;
        /// <summary>
        /// Raised when decryption succeeds but the JSON fails to deserialize or yields a type
        /// outside the dispatch list.
        /// </summary>
        public event EventHandler UnknownMessageFormatReceived;
        public event EventHandler<SessionValidationEventArgs> ValidationDataSent;
        public event EventHandler<TokenFileDownloadedEventArgs> TokenFileDownloaded;
        /// <summary>
        /// Raised by SendValidationSuccessMessage on any failure: a non-success HTTP status, an
        /// empty or unparsable body, a server result other than success, or an exception.
        /// </summary>
        public event EventHandler DataRequestError;
        /// <summary>
        /// Raised by GetVersioningData when no usable versioning data arrives or an exception
        /// occurs.
        /// </summary>
        public event EventHandler DataRequestWarning;
        public event EventHandler<VersioningDataAquiredEventArgs> VersioningDataAquired;
        public event EventHandler<ValidationConfigurationAquiredEventArgs> ValidationConfigurationAquired;
        public event EventHandler ValidationConfigurationRequestError;
        public event EventHandler PortAssignmentFailed;


        #endregion

        #region Public

        #region Constructor

        /// <summary>
        /// Builds the monitor and subscribes to it at once, but nothing is received until
        /// StartRequestMonitor is called.
        /// </summary>
        public DataRequestService(ConfigurationBuilder configuration, ILogger logger)
        {
            ConfigurationBuilder = configuration;
            Logger = logger;

            RequestMonitor = new RequestMonitor(configuration, logger);
            RequestMonitor.SocketRequestReceived += OnSocketRequestReceived;
            RequestMonitor.PortAssignmentFailed += OnPortAssignmentFailed;
        }

        #endregion

        #region Service Operations
        
        public void InitialiseService()
        {
        }

        /// <summary>
        /// Detaches from the monitor's events so its messages no longer reach this service; it does
        /// not stop the monitor, so StopRequestMonitor must be called separately if listening has
        /// to end.
        /// </summary>
        public void DisposeService()
        {
            RequestMonitor.SocketRequestReceived -= OnSocketRequestReceived;
            RequestMonitor.PortAssignmentFailed -= OnPortAssignmentFailed;
        }

        #endregion

        #region DataRequestServiceInterface

        public void StartRequestMonitor()
        {
            RequestMonitor.StartMonitor();
        }

        public void StopRequestMonitor()
        {
            RequestMonitor.StopMonitor();
        }

        /// <summary>
        /// Returns at once, because the POST runs in an async void helper whose completion and
        /// errors surface only as events. Any request other than JsonValidationDataRequest is
        /// ignored without raising an event.
        /// </summary>
        public void SendValidationData(Uri validationUri, JsonOutgoingRequest validationData)
        {
            if( !(validationData is JsonValidationDataRequest) )
            {
                return;
            }

            // A client result equal to "success" sends the success message, whose reply is checked
            // and raises events; any other result sends the failure message, whose reply is only
            // logged.
            if ( ((validationData as JsonValidationDataRequest).ClientActionResponse.Result.Equals(ResponseSuccess)) )
            {
                SendValidationSuccessMessage(validationUri, validationData);
            }
            else
            {
                SendValidationFailureMessage(validationUri, validationData);
            }
        }

        /// <summary>
        /// Fire-and-forget: the work runs on a thread-pool task and the caller gets no Task, so
        /// results arrive only as VersioningDataAquired or DataRequestWarning.
        /// skipLauncherInstaller is passed through unchanged into the event args.
        /// </summary>
        public void GetVersioningData(bool skipLauncherInstaller)
        {
            Task.Run(async () =>
            {
                try
                {
                    var httpClient = new HubHttpClient(ConfigurationBuilder, Logger);
                    UpgradeResponseWrapper responseWrapper =  await httpClient.GetVersioningData();
                    // A null wrapper, or an institution ID that exists with no response, counts as
                    // a warning. A missing institution ID goes on even with a null response and is
                    // reported as IgnoreFailure.
                    if (responseWrapper == null || (responseWrapper.InstitutionIdExists && responseWrapper.Response == null))
                    {
                        AlertDataRequestWarning();
                        return;
                    }
                    // Subscribers run inside this try, so an exception thrown by a
                    // VersioningDataAquired handler is logged and also raises DataRequestWarning.
                    AlertVersioningDataAquired(responseWrapper.Response,responseWrapper.InstitutionIdExists, skipLauncherInstaller);
                }
                catch (Exception e)
                {
                    Logger.LogException(this, "Exception caught while getting versioning data.", e);
                    AlertDataRequestWarning();
                }
            });
        }

        /// <summary>
        /// Unlike GetVersioningData this can be awaited, yet it never throws: a null wrapper, a
        /// null response or an exception each raise ValidationConfigurationRequestError.
        /// </summary>
        public async Task GetValidationConfiguration(string configurationUrl)
        {
            try
            {
                var httpClient = new HubHttpClient(ConfigurationBuilder, Logger);
                ValidationConfigurationResponseWrapper responseWrapper = await httpClient.GetValidationConfiguration(configurationUrl);
                if (responseWrapper == null || responseWrapper.Response == null)
                {
                    AlertValidationConfigurationRequestError();
                    return;
                }
                // Handlers run inside the try, so a handler exception is caught below and the
                // error event can follow an acquired event.
                AlertValidationConfigurationAquired(responseWrapper.Response);
            }
            catch (Exception e)
            {
                Logger.LogException(this, "Exception caught while getting validation configuration. ", e);
                AlertValidationConfigurationRequestError();
                return;
            }
        }

        /// <summary>
        /// Hands the text to the monitor's ProcessIncomingMessage rather than decrypting it here,
        /// unlike ProcessRetrievedMessage.
        /// </summary>
        public void ProcessManualRequest(string request)
        {
            Logger.LogInformation(this, "Sending incoming manual request to process monitor");
            RequestMonitor.ProcessIncomingMessage(request);
        }
        
        /// <summary>
        /// Treats the string as Base64 ciphertext and dispatches it like a socket message, on the
        /// caller's thread.
        /// </summary>
        public void ProcessRetrievedMessage(string message)
        {
            ProcessEncryptedMessage(message);
        }
        
        #endregion

        #endregion Public

        #region Helper Functions

        #region SendingMessageToClient

        /// <summary>
        /// async void means the caller cannot await this method and exceptions must not escape it,
        /// so the whole body sits in one try that turns every failure into DataRequestError.
        /// </summary>
        private async void SendValidationSuccessMessage(Uri validationUri, JsonOutgoingRequest validationData)
        {
            Logger.LogInformation(this, "Started sending validation data...");

            try
            {
                using (var client = new HttpClient())
                {
                    // The payload goes from object to UTF-8 JSON bytes, then AES with the fixed
                    // key bytes, then Base64 text, then the form field "message".
                    byte[] jsonOutgoingRequest = JsonSerializer.Serialize(validationData);
                    Logger.LogInformation(this, "Validation message sent to Hub: " + Utilities.Obfuscation.ObfuscatorUtility.Obfuscate(Encoding.UTF8.GetString(jsonOutgoingRequest)));
                    string encryptedJson = Convert.ToBase64String(AesCrypto.AesEncrypt(jsonOutgoingRequest, Encoding.UTF8.GetBytes("AES_KEY_PLACEHOLDER")));
                    var content = new FormUrlEncodedContent(new Dictionary<string, string>()
                    {
                        { Message, encryptedJson }
                    });

                    Logger.LogInformation(this, "Sending validation message to: " + validationUri.ToString());
                    // A new HttpClient is created and disposed for each call by the surrounding
                    // using block.
                    HttpResponseMessage response = await client.PostAsync(validationUri, content);
                    if (response.IsSuccessStatusCode)
                    {
                        Logger.LogInformation(this, "Server returned success status code: " + response.StatusCode.ToString());
                        var responseString = await response.Content.ReadAsStringAsync();

                        // A 2xx reply with an empty body still counts as an error.
                        if ( !responseString.Equals(string.Empty) )
                        {
                            JsonValidationServerResponse jsonResponse = null;
                            // Parse exceptions are swallowed so that a bad body reaches the null
                            // check below and raises DataRequestError with its own log line.
                            try
                            {
                                jsonResponse = JsonSerializer.DeserializeResponse<JsonValidationServerResponse>(Encoding.UTF8.GetBytes(responseString));
                            }
                            catch
                            {
                            }

                            Logger.LogInformation(this, "Received response is: '" + responseString + "'");

                            if (jsonResponse == null)
                            {
                                Logger.LogInformation(this, "Failed to parse JSON response.");
                                AlertDataRequestError();
                            }
                            else
                            {
                                // A parsed reply without ValidationResponse throws here and lands
                                // in the outer catch, which also raises DataRequestError.
                                if ( jsonResponse.ValidationResponse.Result.Equals(ResponseSuccess) )
                                {
                                    Logger.LogInformation(this, "Successfully validated session.");
                                    // The event carries the original outgoing request, not the
                                    // server reply; the cast holds because SendValidationData only
                                    // calls this method with a JsonValidationDataRequest.
                                    SessionValidationEventArgs eventArgs = new SessionValidationEventArgs
                                    {
                                        ValidationData = (JsonValidationDataRequest)validationData
                                    };

                                    AlertValidationDataSent(eventArgs);
                                }
                                else
                                {
                                    Logger.LogInformation(this, "Failed to validate session. Reason: " + jsonResponse.ValidationResponse.ResponseData.Message);
                                    AlertDataRequestError();
                                }
                            }
                        }
                        else
                        {
                            Logger.LogInformation(this, "Validation server returned empty response. Unknown error.");
                            AlertDataRequestError();
                        }
                    }
                    else
                    {
                        // Logs the reason phrase and numeric code, for example "Reason: Not Found
                        // (code = 404)." for a 404.
                        Logger.LogError(this, "Validation failed. Server returned error. Reason: " + response.ReasonPhrase + " (code = " + (int)response.StatusCode + ").");
                        AlertDataRequestError();
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogException(this, "Exception caught while sending validation data.", e);
                AlertDataRequestError();
            }
        }

        /// <summary>
        /// Uses the same encryption and POST as the success path but raises no event: a non-2xx
        /// status or an exception is only logged.
        /// </summary>
        private async void SendValidationFailureMessage(Uri validationUri, JsonOutgoingRequest validationData)
        {
            Logger.LogInformation(this, "Started sending validation data failure message...");

            try
            {
                using (var client = new HttpClient())
                {
                    byte[] jsonOutgoingRequest = JsonSerializer.Serialize(validationData);
                    Logger.LogInformation(this, "Validation message sent to Hub: " + Utilities.Obfuscation.ObfuscatorUtility.Obfuscate(Encoding.UTF8.GetString(jsonOutgoingRequest)));
                    string encryptedJson = Convert.ToBase64String(AesCrypto.AesEncrypt(jsonOutgoingRequest, Encoding.UTF8.GetBytes("AES_KEY_PLACEHOLDER")));
                    var content = new FormUrlEncodedContent(new Dictionary<string, string>()
                    {
                        { Message, encryptedJson }
                    });

                    Logger.LogInformation(this, "Sending validation message to: " + validationUri.ToString());
                    HttpResponseMessage response = await client.PostAsync(validationUri, content);
                    if (!response.IsSuccessStatusCode)
                    {
                        Logger.LogInformation(this, "Failed to send validtion failure message to the Hub. Server returned error code: " + response.StatusCode.ToString());
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogException(this, "Failed to send validation failure message to the Hub.", e);
            }
        }

        #endregion

        #region ProcessSocketMessages

        /// <summary>
        /// Socket messages arrive as Base64 strings and take the same path as
        /// ProcessRetrievedMessage.
        /// </summary>
        private void OnSocketRequestReceived(object sender, GenericEventArgs<string> e)
        {
            ProcessEncryptedMessage(e.Value);
        }

        private void OnPortAssignmentFailed(object sender, EventArgs e)
        {
            AlertPortAssignmentFailed();
        }

        /// <summary>
        /// The steps are Base64 decode, AES decrypt with the fixed key, deserialize to a
        /// JsonIncomingRequest subtype, then raise the event for that exact type. Bad Base64 or
        /// failed decryption reaches the outer catch and is only logged, with no event. Only a
        /// deserialize failure or an unlisted type raises UnknownMessageFormatReceived.
        /// </summary>
        private void ProcessEncryptedMessage(string message)
        {
            try
            {
                byte[] decryptedData = AesCrypto.AesDecrypt(Convert.FromBase64String(message), Encoding.UTF8.GetBytes("AES_KEY_PLACEHOLDER"));

                Logger.LogInformation(this, "Incoming request decrypted successfully : " + Utilities.Obfuscation.ObfuscatorUtility.Obfuscate(Encoding.UTF8.GetString(decryptedData)));

                JsonIncomingRequest deserializedData = null;
                try
                {
                    // Exceptions are swallowed so that invalid JSON becomes null and is reported
                    // as an unknown format instead of only being logged.
                    deserializedData = JsonSerializer.Deserialize(decryptedData);
                }
                catch { }

                if (deserializedData != null)
                {
                    Logger.LogInformation(this, "Incoming request deserialised successfully");

                    // Matches on the exact runtime type, so a subclass of any listed type falls
                    // through to the unknown branch.
                    if (deserializedData.GetType() == typeof(JsonVirtualLaunchRequest))
                    {
                        AlertVirtualLaunchRequestReceived((JsonVirtualLaunchRequest)deserializedData);
                    }
                    else if (deserializedData.GetType() == typeof(JsonSccmLaunchRequest))
                    {
                        AlertSccmLaunchRequestReceived((JsonSccmLaunchRequest)deserializedData);
                    }
                    else if (deserializedData.GetType() == typeof(JsonLocalLaunchRequest))
                    {
                        AlertLocalLaunchRequestReceived((JsonLocalLaunchRequest)deserializedData);
                    }
                    else if (deserializedData.GetType() == typeof(JsonValidateRequest))
                    {
                        var jsonValidateRequest = (JsonValidateRequest)deserializedData;
                        var institutionid = jsonValidateRequest.RequestBody.InstitutionId;
                        // Runs outside the inner try: a null or malformed ReturnUrl throws into
                        // the outer catch, and no ValidateRequestReceived event is raised.
                        var returnurl = GetBaseUrl(jsonValidateRequest.RequestBody.Parameters.ReturnUrl);
                        // Set to true only when SaveInstitutionIdAndUrl returns true; subscribers
                        // receive it as InvalidateUpgradeResponse.
                        bool invalidateSession = false;
                        try
                        {
                            bool changedInstitionInformation = false;
                            // The AAWinService instance is disposed right after the save, before
                            // the event is raised.
                            using (AAWinService winservice = new AAWinService())
                            {
                                changedInstitionInformation = winservice.SaveInstitutionIdAndUrl(institutionid, returnurl);
                            }

                            if (!changedInstitionInformation)
                            {
                                Logger.LogInformation(this, "Institution ID is not changed.");
                            }
                            else
                            {
                                invalidateSession = true;
                            }
                        }
                        catch (Exception e)
                        {
                            Logger.LogException(this, "Failed to write Institution ID with exception: ", e);
                        }

                        AlertValidateRequestReceived(jsonValidateRequest, invalidateSession);
                    }
                    else if(deserializedData.GetType() == typeof(JsonProtocolLaunchRequest))
                    {
                        AlertProtocolLaunchRequestReceived((JsonProtocolLaunchRequest)deserializedData);
                    }
                    else if (deserializedData.GetType() == typeof(JsonParallelsRdpLaunchRequest))
                    {
                        AlertParallelsRdpLaunchRequestReceived((JsonParallelsRdpLaunchRequest)deserializedData);
                    }
                    else if (deserializedData.GetType() == typeof(JsonCitrixLaunchRequest))
                    {
                        AlertCitrixLaunchRequestReceived((JsonCitrixLaunchRequest)deserializedData);
                    }
                    else if (deserializedData.GetType() == typeof(JsonRetrieveMessageRequest))
                    {
                        AlertRetrieveMessageRequestReceived((JsonRetrieveMessageRequest)deserializedData);
                    }
                    else if (deserializedData.GetType() == typeof(JsonRemoteDesktopRdpLaunchRequest))
                    {
                        AlertRemoteDesktopRdpLaunchRequestReceived((JsonRemoteDesktopRdpLaunchRequest)deserializedData);
                    }
                    else
                    {
                        Logger.LogInformation(this, "Unknown message request received.");
                        AlertUnknownMessageFormatReceived();
                    }
                }
                else
                {
                    Logger.LogInformation(this, "Unknown message format received.");

                    AlertUnknownMessageFormatReceived();
                }
            }
            catch (Exception e)
            {
                Logger.LogException(this, e);
            }
        }

        private string GetBaseUrl(string fullUrl)
        {
            // Constructed before the try, so a null or invalid URL throws to the caller instead of
            // producing an empty string.
            var uri = new Uri(fullUrl);

            var baseUrl = string.Empty;
            try
            {
                 baseUrl =   uri.Scheme + Uri.SchemeDelimiter + uri.Host;
                 baseUrl = baseUrl + ":" + uri.Port.ToString() + "/";
            }
            catch (Exception ex)
            {
                Logger.LogException(this, ex);
            }
            return baseUrl;
        }

        #endregion ProcessSocketMessages

        #region Alert Message

        /// <summary>
        /// Copies the delegate to a local before the null check and the call. Handlers run
        /// synchronously, and their exceptions propagate to the caller; for incoming messages that
        /// is ProcessEncryptedMessage's catch, which only logs them.
        /// </summary>
        public void AlertCitrixLaunchRequestReceived(JsonCitrixLaunchRequest request)
        {
            EventHandler<DataRequestEventArgs<JsonCitrixLaunchRequest>> handler = null;
            try
            {
                handler = CitrixLaunchRequestReceived;
            }
            catch { }

            if (handler != null)
            {
                DataRequestEventArgs<JsonCitrixLaunchRequest> args = new DataRequestEventArgs<JsonCitrixLaunchRequest>(request);
                handler(this, args);
            }
        }

        public void AlertVirtualLaunchRequestReceived(JsonVirtualLaunchRequest request)
        {
            EventHandler<DataRequestEventArgs<JsonVirtualLaunchRequest>> handler = null;
            try
            {
                handler = VirtualLaunchRequestReceived;
            }
            catch { }

            if (handler != null)
            {
                DataRequestEventArgs<JsonVirtualLaunchRequest> args = new DataRequestEventArgs<JsonVirtualLaunchRequest>(request);
                handler(this, args);
            }
        }

        public void AlertSccmLaunchRequestReceived(JsonSccmLaunchRequest request)
        {
            EventHandler<DataRequestEventArgs<JsonSccmLaunchRequest>> handler = null;
            try
            {
                handler = SccmLaunchRequestReceived;
            }
            catch { }

            if (handler != null)
            {
                DataRequestEventArgs<JsonSccmLaunchRequest> args = new DataRequestEventArgs<JsonSccmLaunchRequest>(request);
                handler(this, args);
            }
        }

        public void AlertLocalLaunchRequestReceived(JsonLocalLaunchRequest request)
        {
            EventHandler<DataRequestEventArgs<JsonLocalLaunchRequest>> handler = null;
            try
            {
                handler = LocalLaunchRequestReceived;
            }
            catch { }

            if (handler != null)
            {
                DataRequestEventArgs<JsonLocalLaunchRequest> args = new DataRequestEventArgs<JsonLocalLaunchRequest>(request);
                handler(this, args);
            }
        }

        /// <summary>
        /// invalidateSession reaches subscribers through InvalidateUpgradeResponse on the event
        /// args.
        /// </summary>
        public void AlertValidateRequestReceived(JsonValidateRequest request, bool invalidateSession)
        {
            EventHandler<DataRequestEventArgs<JsonValidateRequest>> handler = null;
            try
            {
                handler = ValidateRequestReceived;
            }
            catch { }

            if (handler != null)
            {
                DataRequestEventArgs<JsonValidateRequest> args = new DataRequestEventArgs<JsonValidateRequest>(request);
                args.InvalidateUpgradeResponse= invalidateSession;
                handler(this, args);
            }
        }

        public void AlertProtocolLaunchRequestReceived(JsonProtocolLaunchRequest request)
        {
            if (ProtocolLaunchRequestReceived != null)
            {
                DataRequestEventArgs<JsonProtocolLaunchRequest> args = new DataRequestEventArgs<JsonProtocolLaunchRequest>(request);
                ProtocolLaunchRequestReceived(this, args);
            }
        }

        public void AlertRetrieveMessageRequestReceived(JsonRetrieveMessageRequest request)
        {
            if (RetrieveMessageRequestReceived != null)
            {
                DataRequestEventArgs<JsonRetrieveMessageRequest> args = new DataRequestEventArgs<JsonRetrieveMessageRequest>(request);
                RetrieveMessageRequestReceived(this, args);
            }
        }

        public void AlertParallelsRdpLaunchRequestReceived(JsonParallelsRdpLaunchRequest request)
        {
            if (ParallelsRdpLaunchRequestReceived != null)
            {
                DataRequestEventArgs<JsonParallelsRdpLaunchRequest> args = new DataRequestEventArgs<JsonParallelsRdpLaunchRequest>(request);
                ParallelsRdpLaunchRequestReceived(this, args);
            }
        }

        public void AlertRemoteDesktopRdpLaunchRequestReceived(JsonRemoteDesktopRdpLaunchRequest request)
        {
            if (RemoteDesktopRdpLaunchRequestReceived != null)
            {
                DataRequestEventArgs<JsonRemoteDesktopRdpLaunchRequest> args = new DataRequestEventArgs<JsonRemoteDesktopRdpLaunchRequest>(request);
                RemoteDesktopRdpLaunchRequestReceived(this, args);
            }
        }

        protected void AlertUnknownMessageFormatReceived()
        {
            if (UnknownMessageFormatReceived != null)
            {
                UnknownMessageFormatReceived(this, new EventArgs());
            }
        }

        protected void AlertValidationDataSent(SessionValidationEventArgs args)
        {
            if (ValidationDataSent != null)
            {
                ValidationDataSent(this, args);
            }
        }

        protected void AlertDataRequestError()
        {
            if (DataRequestError != null)
            {
                DataRequestError(this, EventArgs.Empty);
            }
        }

        protected void AlertDataRequestWarning()
        {
            if (DataRequestWarning != null)
            {
                DataRequestWarning(this, EventArgs.Empty);
            }
        }
        protected void AlertValidationConfigurationRequestError()
        {
            if (ValidationConfigurationRequestError != null)
            {
                ValidationConfigurationRequestError(this, EventArgs.Empty);
            }
        }
        /// <summary>
        /// Args are built only when there are subscribers. Status mapping: institution ID present
        /// with data gives Success; institution ID absent gives IgnoreFailure whatever the data;
        /// present without data gives Failure. skipLauncherInstaller is copied in every case.
        /// </summary>
        protected void AlertVersioningDataAquired(JsonUpgradeResponse versionigData,bool institutionIdExists, bool skipLauncherInstaller)
        {
            if (VersioningDataAquired != null)
            {
                var aquiredEventArgs = new VersioningDataAquiredEventArgs();
                if(institutionIdExists && versionigData != null)
                {
                    aquiredEventArgs.VersioningData = versionigData;
                    aquiredEventArgs.Status = VersioningDataAquiredStatus.Success;
                }
                else if(!institutionIdExists)
                {
                    aquiredEventArgs.Status = VersioningDataAquiredStatus.IgnoreFailure;
                }
                else
                {
                    aquiredEventArgs.Status = VersioningDataAquiredStatus.Failure;
                }
                aquiredEventArgs.skipLauncherInstaller = skipLauncherInstaller;
                VersioningDataAquired(this, aquiredEventArgs);
            }
        }

        /// <summary>
        /// Unlike most of the alerts, the args are built even with no subscribers; ?.Invoke skips
        /// the call when none are attached.
        /// </summary>
        protected void AlertValidationConfigurationAquired(JsonValidationConfigurationResponse response)
        {
            var aquiredEventArgs = new ValidationConfigurationAquiredEventArgs();
            aquiredEventArgs.ValidationConfigurationReponse = response;
            ValidationConfigurationAquired?.Invoke( this, aquiredEventArgs);
        }

        protected void AlertPortAssignmentFailed()
        {
            PortAssignmentFailed?.Invoke(this, new EventArgs());
        }
        #endregion

        #endregion Helper Functions

        #region Properties

        /// <summary>
        /// Assigned only in the constructor, so the subscriptions made there and removed in
        /// DisposeService refer to the same monitor.
        /// </summary>
        private RequestMonitor RequestMonitor
        {
            get;
            set;
        }

        private ILogger Logger
        {
            get;
            set;
        }

        private ConfigurationBuilder ConfigurationBuilder
        {
            get;
            set;
        }
        
        #endregion

    }
}
