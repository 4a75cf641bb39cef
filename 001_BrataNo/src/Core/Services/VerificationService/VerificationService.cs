/*
 * Builds a session validation request from the session id, gathered device data, Citrix, WVD and
 * SCCM information, local applications and a Unix timestamp, and resolves the URL it should go to.
 * Nothing here sends the request: ExecuteHttpRequest hands the URL and data to SessionValidated
 * subscribers. When any step throws, ValidateSession returns false, and PrepareValidationError
 * builds a failure payload carrying the exception message and raises it through
 * SessionValidationError.
 */
using Newtonsoft.Json;
using BrataNo.Core.Common.CommonTypes.SessionValidation;
using BrataNo.Core.Common.RegistryAccess;
using BrataNo.Core.Common.Wrapper.DataRequest;
using BrataNo.Core.Configuration;
using BrataNo.Core.Logger;
using BrataNo.Core.Services.ParallelsServiceFactory;
using Utilities.MachineInfo;
using System;
using System.Collections.Generic;

namespace BrataNo.Core.Services.VerificationService
{
    public class VerificationService : BaseService, IVerificationService
    {
        private const string X86 = "32-bit";
        private const string X64 = "64-bit";
        private const string WindowsOsCategory = "windows";
        private const string TrueStringValue = "1";
        private const string FalseStringValue = "0";
        private const string IdentifierSalt = "IDENTIFIER_SALT_PLACEHOLDER";
        private const string ValidationSalt = "VALIDATION_SALT_PLACEHOLDER";
        private const string ValidationLocation = "/appj/user-session/validate";

        /// <summary>
        /// Created in the constructor from the logger; it supplies both the device info and the
        /// local application list.
        /// </summary>
        private MachineInfo m_machineInfoManager;

        #region Events

        public event EventHandler<SessionValidationEventArgs> SessionValidated;

        protected virtual void AlertSessionValidated(SessionValidationEventArgs args)
        {
            if (SessionValidated != null)
                SessionValidated(this, args);
        }

        public event EventHandler<DeviceInfoGatheredEventArgs> DeviceInfoGathered;

        protected virtual void AlertDeviceInfoGathered(DeviceInfoGatheredEventArgs args)
        {
            if (DeviceInfoGathered != null)
                DeviceInfoGathered(this, args);
        }

        public event EventHandler<SessionValidationEventArgs> SessionValidationError;

        protected virtual void AlertSessionValidationError(SessionValidationEventArgs args)
        {
            if (SessionValidationError != null)
                SessionValidationError(this, args);
        }

        #endregion

        #region Properties

        public ILogger Logger { get; set; }

        public ConfigurationBuilder ConfigurationBuilder { get; set; }
        #endregion

        public VerificationService(ConfigurationBuilder configuration, ILogger logger)
        {
            ConfigurationBuilder = configuration;
            Logger = logger;
            m_machineInfoManager = new MachineInfo(logger);
        }

        /// <summary>
        /// Returns true once the request has been handed to SessionValidated. Any exception,
        /// including one from machine info gathering or URL building, is logged, reported through
        /// PrepareValidationError and turned into false.
        /// </summary>
        public bool ValidateSession(string sessionId, string returnUrl, string configurationUrl, List<string> fullpathExes, List<string> sccmAvailableApps, JsonCitrixInfo citrixInfo, JsonWvdInfo wvdInfo)
        {
            try
            {
                Logger.LogInformation(this, "Started validating session...");

                JsonValidationDataRequest jsonValidationRequest = new JsonValidationDataRequest();
                JsonClientActionResponse clientResponse = new JsonClientActionResponse();
                clientResponse.Action = "validate";
                clientResponse.Result = "success";
                JsonValidationData jsonValidationData = new JsonValidationData()
                {
                    SessionId = sessionId,
                };
                clientResponse.JsonValidationData = jsonValidationData;
                jsonValidationRequest.ClientActionResponse = clientResponse;
                Logger.LogInformation(this, "Gathering machine info");
                JsonDeviceInfo jsonDeviceInfo = m_machineInfoManager.GatherMachineInfo();
                Logger.LogInformation(this, "Machine info gathered");
                jsonValidationRequest.ClientActionResponse.JsonValidationData.JsonDeviceInfo = jsonDeviceInfo;

                JsonAdditionalInfo jsonAdditionalInfo = new JsonAdditionalInfo();
                // Assigned even when null, unlike wvdInfo below, which leaves the property at its
                // default when null.
                jsonAdditionalInfo.JSonCitrixInfo = citrixInfo;

                if (wvdInfo != null)
                {
                    jsonAdditionalInfo.JsonWvdInfo = wvdInfo;
                }

                //Gather sccm client information
                Logger.LogInformation(this, "Gathering SCCM client information");
                JsonSccmInfo sccmInfo = new JsonSccmInfo();
                sccmInfo.SccmInstalled = false;
                // A null list means no SCCM client. An empty but non-null list still sets
                // SccmInstalled to true, with an empty array.
                if (sccmAvailableApps != null)
                {
                    sccmInfo.SccmInstalled = true;
                    sccmInfo.AvailableApplications = sccmAvailableApps.ToArray();
                }

                jsonAdditionalInfo.JsonSccmInfo = sccmInfo;

                jsonValidationRequest.ClientActionResponse.JsonValidationData.JsonAdditionalInfo = jsonAdditionalInfo;

                #region Start executables

                // Reaches through the JsonAdditionalInfo assigned just above, so this line must
                // come after that assignment.
                jsonValidationRequest.ClientActionResponse.JsonValidationData.JsonAdditionalInfo.LocalApplications = m_machineInfoManager.GetLocalApplications(fullpathExes);

                #endregion

                Logger.LogInformation(this, "Generating timestamp.");
                long timestamp = GenerateTimestamp();
                jsonValidationRequest.Timestamp = timestamp;

                Logger.LogInformation(this, "Building validation URL.");
                // Runs after the payload is built, so a missing base URL is detected only after
                // machine info has been gathered.
                Uri validationUrl = BuildValidationUrl(returnUrl);
                Logger.LogInformation(this, "Validation URL built.");
                Logger.LogInformation(this, "Executing HTTP request.");
                ExecuteHttpRequest(validationUrl, jsonValidationRequest);
                return true;
            }
            catch (Exception e)
            {
                Logger.LogException(this, "Exception caught while validating session.", e);
                PrepareValidationError(e, returnUrl);
                return false;
            }
        }


        /// <summary>
        /// args is created outside the try, so the error event is raised even when building the
        /// payload fails. If the original exception came from BuildValidationUrl, the same call
        /// throws again here, leaving ValidationUri and ValidationData unset on the raised args.
        /// </summary>
        public void PrepareValidationError(Exception e, string returnUrl)
        {
            SessionValidationEventArgs args = new SessionValidationEventArgs();
            try
            {
                JsonValidationDataRequest jsonValidationRequest = new JsonValidationDataRequest();
                long timestamp = GenerateTimestamp();
                jsonValidationRequest.Timestamp = timestamp;

                JsonClientActionResponse clientResponse = new JsonClientActionResponse();
                clientResponse.Action = "validate";
                clientResponse.Result = "failure";
                JsonValidationData jsonValidationData = new JsonValidationData()
                {
                    Message = e.Message,
                };
                clientResponse.JsonValidationData = jsonValidationData;
                jsonValidationRequest.ClientActionResponse = clientResponse;
                args.ValidationUri = BuildValidationUrl(returnUrl);
                args.ValidationData = jsonValidationRequest;
            }
            catch (Exception)
            {
                //cannot do any more here
            }
            AlertSessionValidationError(args);
        }

        /// <summary>
        /// Returns whole seconds since the Unix epoch. Math.Round uses banker's rounding by
        /// default, so 100.5 seconds becomes 100 and 101.5 becomes 102.
        /// </summary>
        private long GenerateTimestamp()
        {
            DateTime origin = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            TimeSpan timeStamp;
            // Converting local time to UTC matches the UTC origin, so no time zone offset enters
            // the difference.
            DateTime today = DateTime.Now;
            today = today.ToUniversalTime();
            timeStamp = today.Subtract(origin);
            return Convert.ToInt64(Math.Round(timeStamp.TotalSeconds));
        }

        /// <summary>
        /// A non-empty returnUrl is used as it is, with no path appended; otherwise
        /// ValidationLocation is appended to the registry base URL. new Uri throws
        /// UriFormatException when the result is not an absolute URI.
        /// </summary>
        private Uri BuildValidationUrl(string returnUrl)
        {
            Logger.LogInformation(this, "Building validation url. Return url is: " + returnUrl);

            string validationBaseAddress;
            if (returnUrl != null && !returnUrl.Equals(string.Empty))
            {
                validationBaseAddress = returnUrl;
            }
            else
            {
                //check registry too
                validationBaseAddress = RegistryReader.ReadFromRegistry(RegistryConstants.ElmerixRegistryRoot, 
                    RegistryConstants.BaseUrl);
                // Only a null registry value is rejected here; ValidateSession catches the
                // exception and reports a validation error.
                if (validationBaseAddress == null)
                {
                    Logger.LogInformation(this, "Failed to read base validation location.");
                    throw new InvalidOperationException("No return url and no base url to validate the session with.");
                }

                // Strips one trailing slash so that exactly one slash joins the base and the path:
                // "srv/" becomes "srv/appj/user-session/validate".
                if (validationBaseAddress.EndsWith("/"))
                {
                    validationBaseAddress = validationBaseAddress.Substring(0, validationBaseAddress.Length - 1);
                }
                validationBaseAddress += ValidationLocation;
            }
            return new Uri(validationBaseAddress);
        }


        /// <summary>
        /// Despite its name, this performs no HTTP call: it packs the URL and data into event args
        /// and raises SessionValidated, so any sending happens in subscribers.
        /// </summary>
        private void ExecuteHttpRequest(Uri requestUri, JsonValidationDataRequest request)
        {
            SessionValidationEventArgs args = new SessionValidationEventArgs();
            args.ValidationUri = requestUri;
            args.ValidationData = request;
            AlertSessionValidated(args);
        }
    }
}
