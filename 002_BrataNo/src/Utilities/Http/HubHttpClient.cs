/*
 * Talks to a remote hub over HTTP. It downloads token and RDP payloads into the application temp
 * folder and fetches versioning, validation configuration and client message data. Outgoing POST
 * bodies follow one path: serialize to JSON bytes, AES-encrypt with EncryptionKey, Base64-encode,
 * and send as the single form field named by Message. Replies are read as plain JSON text into a
 * typed wrapper. For versioning and base URL calls the raw text is parsed a second time so an
 * encrypted ResponseData string can be Base64-decoded, decrypted and deserialized. The hub base
 * URL comes from the registry first and from a central API as a fallback; the fallback result is
 * saved back through AAWinService. Failures are logged and mostly turned into null returns or
 * partly filled response objects rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using BrataNo.Core.Common.Crypto;
using BrataNo.Core.Common.Wrapper.DataRequest;
using BrataNo.Core.Configuration;
using BrataNo.Core.Configuration.Folders;
using BrataNo.Core.Logger;
using System.Net.Http;
using System.Text;
using BrataNo.Core.Common.RegistryAccess;
using BrataNo.Core.WinService;
using Utilities.Json;
using Utilities.Obfuscation;
using ILogger=BrataNo.Core.Logger.ILogger;

namespace Utilities.Http
{
    /// <summary>
    /// Keeps no HTTP state between calls: each request method creates and disposes its own
    /// HttpClient. The only shared state is the Logger and ConfigurationBuilder, both set in the
    /// constructor.
    /// </summary>
    public class HubHttpClient
    {
        /// <summary>
        /// Name of the single form field that carries the encrypted, Base64-encoded request in the
        /// POSTs made by DownloadTokenFile and SendRequestToHub.
        /// </summary>
        private const string Message = "message";
        /// <summary>
        /// Result string treated as success by the token, RDP, validation and versioning checks. It
        /// is compared with string.Equals, which is ordinal and case-sensitive, so any other
        /// spelling counts as failure.
        /// </summary>
        private const string ResponseSuccess = "success";
        /// <summary>
        /// One key serves request encryption and response decryption. It is turned into bytes with
        /// UTF-8 before each AesCrypto call, so changing it changes both directions at once.
        /// </summary>
        private const string EncryptionKey = "<encryption-key>";

        /// <summary>
        /// Only stores the dependencies; no network or registry access happens until a method is
        /// called.
        /// </summary>
        public HubHttpClient(ConfigurationBuilder configuration, ILogger logger)
        {
            Logger = logger;
            ConfigurationBuilder = configuration;
        }

        /// <summary>
        /// Posts a jukebox-launch action, then decodes the returned hex token contents and saves
        /// them as a .tok file in the temp folder. Returns null only when the HTTP status is not a
        /// success. On an empty body, unparsable JSON, a non-success result or odd-length hex it
        /// returns a DownloadTokenResponse whose TokenFilePath and ApplicationGuid stay unset.
        /// </summary>
        public async Task<DownloadTokenResponse> DownloadTokenFile(string launchUrl, JsonLaunchData launchData, JsonDeviceInfo deviceInfo, bool prerequisiteLaunch)
        {
            var returnValue = new DownloadTokenResponse();

            using (var client = new HttpClient())
            {
                // The action name, a Unix-seconds timestamp and the caller's launch data, device
                // info and prerequisite flag are nested in this object. That object is then
                // wrapped again in the download request envelope below.
                var clientActionResponseDownload = new JsonClientActionResponseDownload
                {
                    Action = "jukebox-launch",
                    Timestamp = GenerateTimestamp(),
                    ResponseData = new JsonDownloadResponseData
                    {
                        LaunchData = launchData,
                        DeviceInfo = deviceInfo,
                        PrerequisiteLaunch = prerequisiteLaunch
                    }
                };
                var request = new JsonDownloadTokenRequest
                {
                    ClientActionResponse = clientActionResponseDownload
                };
                // Serialize yields UTF-8 bytes. The same array is decoded for the log line and
                // passed directly to AesEncrypt, so no second serialization is needed.
                var serializedRequest = JsonSerializer.Serialize(request);
                
                Logger.LogInformation(this, "We are sending request to download token file: " + Encoding.UTF8.GetString(serializedRequest));

                // Encrypts the JSON bytes with the UTF-8 bytes of EncryptionKey, then
                // Base64-encodes the cipher text so it can travel as a text form value.
                // PrapareMessageForSending repeats these steps for the other POST requests.
                var downloadData = Convert.ToBase64String(AesCrypto.AesEncrypt(serializedRequest, Encoding.UTF8.GetBytes(EncryptionKey)));
                // FormUrlEncodedContent percent-encodes the Base64 text, so characters such as
                // '+', '/' and '=' survive the form encoding and reach the server unchanged.
                var content = new FormUrlEncodedContent(new Dictionary<string, string>
                                                            {
                                                                {Message, downloadData}
                                                            });

                // Exceptions thrown by PostAsync, such as a failed connection, are not caught in
                // this method and reach the caller.
                var response = await client.PostAsync(launchUrl, content);
                
                if (!response.IsSuccessStatusCode)
                {
                    Logger.LogError(this, "Failed to download token file. Server returned error code: " + response.StatusCode);
                    // Unlike the later failure branches, this one returns null instead of an empty
                    // DownloadTokenResponse. Callers must therefore handle both a null result and
                    // an object without a path.
                    return null;
                }
                else
                {
                    if (response.IsSuccessStatusCode)
                    {
                        var responseText = await response.Content.ReadAsStringAsync();
                        Logger.LogInformation(this, "Read server response: '" + responseText + "'");

                        // An empty body is logged as an unknown error and falls through to return
                        // the response object with no file path.
                        if (!responseText.Equals(string.Empty))
                        {
                            JsonLaunchServerResponse responseWrapper = null;

                            try
                            {
                                // Parse exceptions are swallowed so a malformed body takes the
                                // same branch as a deserializer that returns null.
                                responseWrapper = JsonSerializer.DeserializeResponse<JsonLaunchServerResponse>(Encoding.UTF8.GetBytes(responseText));
                            }
                            catch
                            {
                                //ignore exception, we know what to do
                            }

                            if (responseWrapper == null)
                            {
                                Logger.LogError(this, "Failed to download token file. Failed to parse JSON response.");
                            }
                            else
                            {
                                // Result must equal the success constant exactly. Any other value,
                                // including different casing, is treated as failure, and only
                                // ResponseData.Message is logged.
                                if (responseWrapper.LaunchResponse.Result.Equals(ResponseSuccess))
                                {
                                    Logger.LogInformation(this, "Successfully downloaded token file.");
                                    // TokenContents is a hex string with two characters per byte.
                                    // An odd length makes GetBytesFromBinaryString return null,
                                    // which leads to the decode error branch below.
                                    var decodedTokenContents =
                                        GetBytesFromBinaryString(responseWrapper.LaunchResponse.ResponseData.TokenContents);

                                    if (decodedTokenContents != null)
                                    {
                                        // The temp folder is created on demand.
                                        // Directory.CreateDirectory also builds any missing parent
                                        // folders and does nothing if the folder already exists.
                                        if (!Directory.Exists(ApplicationFolders.ApplicationTempFolder))
                                        {
                                            Directory.CreateDirectory(ApplicationFolders.ApplicationTempFolder);
                                        }

                                        // The file name is LicenseGuid, an underscore,
                                        // DeliveryMethodId, then .tok. For example, LicenseGuid
                                        // abc and DeliveryMethodId 3 give abc_3.tok in the temp
                                        // folder, so a repeat launch of the same license and
                                        // delivery method targets the same file.
                                        returnValue.TokenFilePath = ApplicationFolders.ApplicationTempFolder + Path.DirectorySeparatorChar +
                                                                    string.Format("{0}_{1}.tok", launchData.LicenseGuid, launchData.DeliveryMethodId);
                                        Logger.LogInformation(this, "Saving token file to: " + returnValue.TokenFilePath);

                                        //check if file already exists
                                        if (File.Exists(returnValue.TokenFilePath))
                                        {
                                            // A token saved earlier under the same name is deleted
                                            // before the new bytes are written, so the newest
                                            // download replaces it.
                                            Logger.LogInformation(this, "File with that name already exists, remove it.");
                                            File.Delete(returnValue.TokenFilePath);
                                        }

                                        File.WriteAllBytes(returnValue.TokenFilePath, decodedTokenContents);

                                        Logger.LogInformation(this, "Successfully saved token file to disk.");

                                        // ApplicationGuid is set only after the file is written. A
                                        // caller that sees it set can also rely on TokenFilePath
                                        // pointing to a written file.
                                        returnValue.ApplicationGuid =  responseWrapper.LaunchResponse.ResponseData.CpApplicationGuid;
                                    }
                                    else
                                    {
                                        Logger.LogError(this, "Failed to decode token file contents.");
                                    }
                                }
                                else
                                {
                                    // A non-success result carries its reason in
                                    // ResponseData.Message, which is logged; the returned object
                                    // keeps no path.
                                    Logger.LogError(this, "Failed to download token file. Reason: " + responseWrapper.LaunchResponse.ResponseData.Message);
                                }
                            }
                        }
                        else
                        {
                            Logger.LogError(this, "Server returned empty response while downloading token file. Unknown error.");
                        }
                    }
                    else
                    {
                        Logger.LogError(this, "Downloading token file failed. Server returned error. Reason: " + response.ReasonPhrase + " (code = " + (int)response.StatusCode + ").");
                    }
                }
            }
            
            // Reached on every path except a failed HTTP status. Callers tell success apart by a
            // set TokenFilePath.
            return returnValue;
        }

        /// <summary>
        /// Fetches launch data with a GET and checks the Base64 RDP payload against the declared
        /// length before writing it as a uniquely named .rdp file. Every handled failure, including
        /// a non-success HTTP status, is logged and returns the DownloadRdpResponse with
        /// RdpFilePath and UserId unset. Unlike DownloadTokenFile, this method returns its response
        /// object rather than null.
        /// </summary>
        public async Task<DownloadRdpResponse> GetLaunchData(string baseUrl, string requestUri, string token)
        {
            var launchDataResponse = new DownloadRdpResponse();

            using (var client = new HttpClient())
            {
                // For example, base "hub/" and requestUri "/launch" combine through
                // CombineUrlParts to "hub/launch". The token is then appended as the last path
                // segment.
                var url = CombineUrlParts(baseUrl, requestUri) + "/" + token;
                Logger.LogInformation(this, url);
                // Exceptions from GetAsync are not caught in this method and propagate to the
                // caller.
                var response = await client.GetAsync(url);
                
                
                if (response.IsSuccessStatusCode)
                {
                    var responseText = await response.Content.ReadAsStringAsync();
                    
                    //remove RDP file contents from logs
                    Logger.LogInformation(this, "Read server response: '" + ObfuscatorUtility.Obfuscate(responseText) + "'");

                    if (!responseText.Equals(string.Empty))
                    {
                        JsonRemoteDesktopLaunchServerResponse responseWrapper = null;

                        try
                        {
                            // A parse exception is swallowed and leaves responseWrapper null,
                            // which the check below reports.
                            responseWrapper = JsonSerializer.DeserializeResponse<JsonRemoteDesktopLaunchServerResponse>(Encoding.UTF8.GetBytes(responseText));
                        }
                        catch
                        {
                            // ignore exception, we know what to do
                        }

                        if (responseWrapper == null)
                        {
                            Logger.LogError(this, "Failed to get launch info. Failed to parse JSON response.");
                        }
                        else
                        {
                            // Uses the same exact, case-sensitive comparison with the success
                            // constant as the token download.
                            if (responseWrapper.LaunchResponse.Result.Equals(ResponseSuccess))
                            {
                                Logger.LogInformation(this, "Successfully downloaded RDP file.");
                                // RdpContents must be standard Base64. An invalid string makes
                                // Convert.FromBase64String throw, and that exception is not caught
                                // in this method.
                                var decodedRdpBytes =
                                    Convert.FromBase64String(responseWrapper.LaunchResponse.ResponseData.RdpContents);

                                if (decodedRdpBytes != null)
                                {
                                    // The decoded byte count must equal ContentLength from the
                                    // same response. For example, 1024 decoded bytes against a
                                    // ContentLength of 1024 are saved; 1023 bytes are rejected and
                                    // nothing is written.
                                    if (decodedRdpBytes.Length == responseWrapper.LaunchResponse.ResponseData.ContentLength)
                                    {
                                        if (!Directory.Exists(ApplicationFolders.ApplicationTempFolder))
                                        {
                                            Directory.CreateDirectory(ApplicationFolders.ApplicationTempFolder);
                                        }

                                        // A fresh Guid per call gives each launch its own file,
                                        // unlike the token file, whose name repeats per license
                                        // and delivery method. Path.Combine inserts the separator.
                                        launchDataResponse.RdpFilePath = Path.Combine(ApplicationFolders.ApplicationTempFolder, string.Format("{0}.rdp", Guid.NewGuid()));
                                        Logger.LogInformation(this, "Saving RDP file to: " + launchDataResponse.RdpFilePath);

                                        //check if file already exists
                                        if (File.Exists(launchDataResponse.RdpFilePath))
                                        {
                                            Logger.LogInformation(this, "File with that name already exists, remove it.");
                                            File.Delete(launchDataResponse.RdpFilePath);
                                        }

                                        File.WriteAllBytes(launchDataResponse.RdpFilePath, decodedRdpBytes);

                                        Logger.LogInformation(this, "Successfully saved RDP file to disk.");
                                        
                                        // UserId is filled from the response Username only after
                                        // the file has been written successfully.
                                        launchDataResponse.UserId = responseWrapper.LaunchResponse.ResponseData.Username;
                                    }
                                    else
                                    {
                                        Logger.LogError(this, "Decoded RDP file length did not match the specified content length.");
                                    }
                                }
                                else
                                {
                                    Logger.LogError(this, "Failed to decode RDP file contents.");
                                }
                            }
                            else
                            {
                                Logger.LogError(this, "Failed to download RDP file.");
                            }
                        }
                    }
                    else
                    {
                        Logger.LogError(this, "Server returned empty response while downloading RDP file. Unknown error.");
                    }
                }
                else
                {
                    Logger.LogError(this, "Downloading RDP file failed. Server returned error. Reason: " + response.ReasonPhrase + " (code = " + (int) response.StatusCode + ").");
                }
            }
            
            return launchDataResponse;
        }

       /// <summary>
       /// Queries the hub for versioning data for the institution stored in the registry. The hub
       /// base URL is read from the registry or, if missing, fetched from the central API. Returns
       /// a wrapper with InstitutionIdExists false and a null Response when no institution ID is
       /// set. Returns a wrapper with Response filled on success, and null for every other failure.
       /// </summary>
       public async Task<UpgradeResponseWrapper> GetVersioningData()
        {
            UpgradeResponseWrapper response = new UpgradeResponseWrapper();
            // Starts as true; only the missing-institution branch sets it to false.
            response.InstitutionIdExists = true;
            response.Response = null;

            // Stays true when the base URL comes from the registry, which allows one central API
            // refresh and one retry later. It is cleared when the URL was just fetched from the
            // central API in this call.
            var refreshBaseUrl = true;
            var centralVersioningApiUrl = ConfigurationBuilder.ApplicationConfiguration.GeneralConfiguration.VersioningLocation;
            // The institution ID is read first because both the central API lookup and the
            // versioning request need it.
            var institutionId = RegistryReader.ReadFromRegistry(RegistryConstants.ElmerixRegistryRoot, RegistryConstants.InstitutionId);

            if (string.IsNullOrEmpty(institutionId))
            {
                this.Logger.LogWarning(this, "No Institution ID found : check your installation if this is not an initial run.");
                
                this.Logger.LogWarning(this, "Unable to retrieve versioning data to check third-party client requirements as no institution ID was found in the registry");
                response.InstitutionIdExists = false;
                
                // Returns the wrapper rather than null so callers can tell a missing installation
                // setting apart from a network or server failure.
                return response;
            }

            var baseUrl = RegistryReader.ReadFromRegistry(RegistryConstants.ElmerixRegistryRoot, RegistryConstants.BaseUrl);

            if (string.IsNullOrEmpty(baseUrl))
            {
                Logger.LogWarning(this,
                                  "Base URL of the hub not found. Send request to central API to find it. Central API location: " + centralVersioningApiUrl + " InstitutionId: " +
                                  institutionId);

                // A non-empty result from RetrieveBaseUrlFromCentralApi already ends with '/' and
                // has already been handed to AAWinService for saving, so no normalization happens
                // here.
                baseUrl = await this.RetrieveBaseUrlFromCentralApi(centralVersioningApiUrl, institutionId);
                if (string.IsNullOrEmpty(baseUrl))
                {
                    this.Logger.LogError(this, "Failed to get base url from central api.");
                    return null;
                }

                refreshBaseUrl = false;
            }
            else
            {
                // Registry values are given a trailing '/' to match URLs from the central API.
                // CombineUrlParts trims it again, so either form joins correctly.
                if (!baseUrl.EndsWith("/"))
                {
                    baseUrl += "/";
                }
            }

            this.Logger.LogInformation(this, 
                "Base url is: " + baseUrl + " Should refresh base url if versioning request fails: " + refreshBaseUrl);

            JsonUpgradeResponse upgradeResponse = null;

            try
            {
                // SendVersioningRequest catches its own exceptions and returns null. This outer
                // catch covers anything that still escapes, so every failure reaches the null
                // check below.
                upgradeResponse = await this.SendVersioningRequest(institutionId, baseUrl);
            }
            catch
            {
                //ignore exception
            }

            //if upgrade response is null try again after retrieving new base url (only if this method call did not try to get
            //new base url from the central api (refreshBaseUrl is false). If this method has tried to get new base url from the
            //central api beforehand there is no reason to try running it again
            if (upgradeResponse != null)
            {
                this.Logger.LogInformation(this, "Versioning request was successful.");
    
                //IMPORTANT: Only set the 'Response' value if the Response is NOT null
                response.Response = upgradeResponse;
                
                return response;
            }

            if (refreshBaseUrl)
            {
                Logger.LogInformation(this,
                                  "Versioning request was unsuccessful. Reaquire base url and resend the request.");

                // The refreshed URL is also passed to AAWinService inside
                // RetrieveBaseUrlFromCentralApi, so a later call can read it from the registry
                // instead of asking the central API again.
                baseUrl = await this.RetrieveBaseUrlFromCentralApi(centralVersioningApiUrl, institutionId);

                if (string.IsNullOrEmpty(baseUrl))
                {
                    this.Logger.LogError(this, "Failed to refresh base url from central api.");
                    // Returns null here, not the wrapper, so callers treat a failed URL refresh
                    // like any other retrieval failure.
                    return null;
                }

                this.Logger.LogInformation(this, "New base url value is: " + baseUrl);
                // This retry is not wrapped in try/catch. SendVersioningRequest's own outer catch
                // still turns its failures into null.
                upgradeResponse = await this.SendVersioningRequest(institutionId, baseUrl);

                if (upgradeResponse == null)
                {
                    this.Logger.LogError(this, "Failed to get versioning data from the Hub after the base url is refreshed.");

                    this.Logger.LogWarning(this, "Unable to retrieve versioning data from URL:" + baseUrl + " with institution ID:" +
                        institutionId + " - Response was: " + response.Response);
                    
                    return null;
                }

                this.Logger.LogInformation(this, "Versioning request was successful after base url refresh.");
                
                //IMPORTANT: Only set the 'Response' value if the Response is NOT null
                response.Response = upgradeResponse;
                
                return response;
            }

            // Reached only when the first attempt failed with a URL just obtained from the central
            // API, so no second lookup or retry is made.
            this.Logger.LogError(this, "Failed to get versioning data from the Hub.");
            
            this.Logger.LogWarning(this, "Unable to retrieve versioning data from URL:" + baseUrl + " with institution ID:" + institutionId +
                                     " - Response was: " + response.Response);
            
            return null;
        }

        /// <summary>
        /// Wraps SendValidationConfigurationRequest. It returns a wrapper holding the configuration
        /// on success and null on any failure, so a non-null result always has Response set.
        /// </summary>
        public async Task<ValidationConfigurationResponseWrapper> GetValidationConfiguration(string configurationUrl)
        {
            var response = new ValidationConfigurationResponseWrapper();
            response.Response = null;

            JsonValidationConfigurationResponse configurationResponse = null;

            try
            {
                // Exceptions are swallowed so they end in the same null-return path as a failed
                // request.
                configurationResponse = await this.SendValidationConfigurationRequest(configurationUrl);
            }
            catch
            {
                //ignore exception
            }
            
            if (configurationResponse != null)
            {
                this.Logger.LogInformation(this, "Validtaion Configuration request was successful.");
    
                //IMPORTANT: Only set the 'Response' value if the Response is NOT null
                response.Response = configurationResponse;
                
                return response;
            }
            
            this.Logger.LogError(this, "Failed to get validation configuration data from the API.");
            
            this.Logger.LogWarning(this, "Unable to retrieve validation configuration from URL:" + configurationUrl 
                                    + " - Response was: " + response.Response);
            
            return null;
        }

        /// <summary>
        /// Posts an encrypted message request for parameters.MessageId to parameters.RequestUrl and
        /// returns the hub's ClientMessage text. Returns null on a transport failure, a parse
        /// failure or a Failure result.
        /// </summary>
        public async Task<string> GetClientMessage(JsonRetrieveMessageParameters parameters)
        {
            var messageRequest = new JsonMessageRequest();
            // The nested RequestBody.Parameters object is used straight after construction; only
            // MessageId is filled before sending.
            messageRequest.RequestBody.Parameters.MessageId = parameters.MessageId;

            ResponseWrapperClass<JsonMessageResponse> response = null;

            try
            {
                response = await this.SendRequestToHub<JsonMessageResponse>(messageRequest, parameters.RequestUrl);
            }
            catch
            {
                //ignore exception
            }

            // Both a null wrapper and a wrapper with a null Response mean the hub call failed or
            // its body could not be parsed.
            if (response == null || response.Response == null)
            {
                this.Logger.LogError(this, "Failed to get retrieve message response from the Hub.");
                return null;
            }
            
            JsonMessageResponseBody messageResponseBody = null; 

            try
            {
                // ResponseBody is read inside try, so any exception from that property becomes a
                // logged null return.
                messageResponseBody = response.Response.ResponseBody;
            }
            catch (Exception ex)
            {
                this.Logger.LogError(this, "Exception getting Hub results for the message request: " + ex.Message);
                return null;
            }

            // Only the Failure constant is treated as an error. Any other Result value, including
            // null, goes on to read ClientMessage, because Failure.Equals(null) is false.
            if (JsonMessageResponseConstants.Failure.Equals(messageResponseBody.Result))
            {
                this.Logger.LogError(this, "Hub returned failure for the message request. Code: " 
                                     + messageResponseBody.Parameters.Code + " reason: " + messageResponseBody.Parameters.Message);
                return null;
            }

            var message = messageResponseBody.Parameters.ClientMessage;

            Logger.LogInformation(this, "Client message is: " + message);

            return message;
        }

        /// <summary>
        /// GETs the configuration and checks the outer result. It then parses the raw body again
        /// into the generic response type to obtain typed ResponseData, which is copied into the
        /// first parse result. Returns null on any handled failure; the outer catch also covers
        /// exceptions thrown while parsing or reading nested properties.
        /// </summary>
        public async Task<JsonValidationConfigurationResponse> SendValidationConfigurationRequest(string configurationUrl)
        {
            try
            {
                this.Logger.LogInformation(this, "Querying Validation Configuration");

                this.Logger.LogInformation(this, "Sending validation configuration request to: " + configurationUrl);

                ResponseWrapperClass<JsonValidationConfigurationServerResponse> configurationResponse = null;

                try
                {
                    // The inner catch logs transport or parse exceptions and leaves
                    // configurationResponse null, which the check below turns into a null return.
                    configurationResponse = await this.SendGetRequestToHub<JsonValidationConfigurationServerResponse>(configurationUrl);
                }
                catch (Exception ex)
                {
                    Logger.LogException(this, "Exception occured while sending request to sever: ", ex);
                }

                if (configurationResponse == null || configurationResponse.Response == null)
                {
                    this.Logger.LogError(this, "Failed to parse server validation configuration response.");
                    this.Logger.LogError(this, "Response from the Server was:" + configurationResponse?.ToString());
                    return null;
                }

                var result = configurationResponse.Response.ConfigurationResponse.Result;
                // An empty or missing result is treated as success; only a non-empty value other
                // than the success constant is a failure.
                if (!string.IsNullOrEmpty(result) && !result.Equals(ResponseSuccess))
                {
                    //get the response data so we can show proper error message
                    var failedResponse = JsonSerializer.DeserializeResponse<JsonValidationConfigurationServerResponse<JsonValidationConfigurationResponseData>>(
                                            Encoding.UTF8.GetBytes(configurationResponse.RawResponse));
                    this.Logger.LogError(this,
                                         "Server returned failure message. Code: " + failedResponse.ConfigurationResponse.ResponseData.Code + " message: " + failedResponse.ConfigurationResponse.ResponseData.Message
                                         );

                    return null;
                }

                // The first parse used the non-generic response type. This second parse of the
                // same raw text supplies ResponseData as JsonValidationConfigurationResponseData,
                // with no decryption, unlike the versioning flow.
                var responseFromApi = JsonSerializer.DeserializeResponse<JsonValidationConfigurationServerResponse<JsonValidationConfigurationResponseData>>(
                                            Encoding.UTF8.GetBytes(configurationResponse.RawResponse));

                // The typed data is moved onto the first parse result so the caller receives a
                // single ConfigurationResponse object.
                configurationResponse.Response.ConfigurationResponse.ResponseData = responseFromApi.ConfigurationResponse.ResponseData;
                return configurationResponse.Response.ConfigurationResponse;
            }
            catch (Exception ex)
            {
                Logger.LogException(this, "WebException caught while getting validation configuration. ", ex);
                return null;
            }
        }

        /// <summary>
        /// Returns whole seconds since the Unix epoch in UTC, used as the Timestamp of the token
        /// download request.
        /// </summary>
        private long GenerateTimestamp()
        {
            var epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // DateTime.Now is converted to UTC before the subtraction, so the local time zone and
            // daylight saving changes do not shift the result.
            var sinceEpoch = DateTime.Now.ToUniversalTime().Subtract(epoch);
            // Math.Round uses banker's rounding by default. 10.4 s gives 10 and 10.6 s gives 11,
            // while an exact half rounds to the even second: 10.5 gives 10 and 11.5 gives 12.
            return Convert.ToInt64(Math.Round(sinceEpoch.TotalSeconds));
        }

        /// <summary>
        /// Turns a hex string into bytes, two characters per byte. For example, "0AFF" becomes the
        /// bytes 0x0A and 0xFF. Returns null for odd length; characters that are not hex digits
        /// make Convert.ToByte throw.
        /// </summary>
        private byte[] GetBytesFromBinaryString(string data)
        {
            // An odd length cannot split into whole byte pairs, so null signals a decode failure
            // to DownloadTokenFile.
            if (data.Length % 2 != 0)
            {
                return null;
            }

            var returnValue = new byte[data.Length/2];
            var j = 0;

            // i walks the string two characters at a time while j counts output bytes, so j always
            // equals i / 2 and the last write lands at index length / 2 - 1.
            for (int i = 0; i < data.Length; i = i + 2)
            {
                // Base-16 parsing accepts both upper- and lower-case hex digits.
                returnValue[j] = Convert.ToByte(data.Substring(i, 2), 16);
                j++;
            }

            return returnValue;
        }

        /// <summary>
        /// Produces the form value for SendRequestToHub: serialize to JSON, log the plaintext,
        /// AES-encrypt with EncryptionKey, then Base64-encode. These are the same steps
        /// DownloadTokenFile performs inline.
        /// </summary>
        private string PrapareMessageForSending(object message)
        {
            var serializedRequest = JsonSerializer.Serialize(message);

            Logger.LogInformation(this, "Sending request: " + Encoding.UTF8.GetString(serializedRequest));

            var messageContent = Convert.ToBase64String(AesCrypto.AesEncrypt(serializedRequest, Encoding.UTF8.GetBytes(EncryptionKey)));

            return messageContent;
        }

        /// <summary>
        /// POSTs an encrypted request and deserializes the plain JSON reply into T. It returns both
        /// the parsed object and the raw text so callers can parse the body again into other
        /// shapes. Returns null for a non-success status, an empty body or unparsable JSON;
        /// exceptions from PostAsync itself propagate.
        /// </summary>
        private async Task<ResponseWrapperClass<T>> SendRequestToHub<T>(object request, string url) where T : class
        {
            using (var client = new HttpClient())
            {
                Logger.LogInformation(this, "Sending request to Hub : " + url);
                var content = new FormUrlEncodedContent(new Dictionary<string, string>
                                                            {
                                                                {Message, PrapareMessageForSending(request)}
                                                            });

                var response = await client.PostAsync(url, content);

                if (!response.IsSuccessStatusCode)
                {
                    Logger.LogError(this, "Failed to get server response. Server returned code: " + response.StatusCode);

                    return null;
                }

                var responseText = await response.Content.ReadAsStringAsync();
                Logger.LogInformation(this, "Server response to request is : " + responseText);

                if (string.IsNullOrEmpty(responseText))
                {
                    Logger.LogError(this, "Server returned empty response.");

                    return null;
                }

                T responseWrapper = null;

                try
                {
                    responseWrapper = JsonSerializer.DeserializeResponse<T>(Encoding.UTF8.GetBytes(responseText));
                }
                catch
                {
                    //ignore exception
                }

                if (responseWrapper == null)
                {
                    Logger.LogError(this, "Failed to parse server response.");

                    return null;
                }

                Logger.LogInformation(this, "Response from the Hub received.");

                // RawResponse is kept because the versioning and institution calls re-deserialize
                // it into generic types to reach their encrypted ResponseData.
                return new ResponseWrapperClass<T>()
                           {
                               RawResponse = responseText,
                               Response = responseWrapper
                           };
            }
        }

        /// <summary>
        /// GET counterpart of SendRequestToHub: it sends no body and uses no encryption. It applies
        /// the same status, empty-body and parse checks and returns the same wrapper shape.
        /// </summary>
        private async Task<ResponseWrapperClass<T>> SendGetRequestToHub<T>(string url) where T : class
        {
            using (var client = new HttpClient())
            {
                this.Logger.LogInformation(this, "Sending request to: " + url);

                var response = await client.GetAsync(url);

                if (!response.IsSuccessStatusCode)
                {
                    Logger.LogError(this, "Failed to get server response. Server returned code: " + response.StatusCode);

                    return null;
                }

                var responseText = await response.Content.ReadAsStringAsync();
                Logger.LogInformation(this, "Server response to request is : " + responseText);

                if (string.IsNullOrEmpty(responseText))
                {
                    Logger.LogError(this, "Server returned empty response.");

                    return null;
                }

                T responseWrapper = null;

                try
                {
                    responseWrapper = JsonSerializer.DeserializeResponse<T>(Encoding.UTF8.GetBytes(responseText));
                }
                catch
                {
                    //ignore exception
                }

                if (responseWrapper == null)
                {
                    Logger.LogError(this, "Failed to parse server response.");

                    return null;
                }

                Logger.LogInformation(this, "Response from the Hub received.");

                return new ResponseWrapperClass<T>()
                       {
                           RawResponse = responseText,
                           Response = responseWrapper
                       };
            }
        }

        /// <summary>
        /// Asks the central API for the hub base URL of the given institution, decrypts the answer
        /// and appends a trailing '/'. It passes the URL to AAWinService.SaveBaseUrl before
        /// returning it. Returns null when the call, the parse or the Failure check fails.
        /// </summary>
        private async Task<string> RetrieveBaseUrlFromCentralApi(string centralVersioningApiUrl, string institutionId)
        {
            Logger.LogInformation(this, "Sending base url request to central api.");

            // The endpoint path comes from configuration and is joined to the central API URL with
            // exactly one '/' by CombineUrlParts.
            var requestUrl = this.CombineUrlParts(centralVersioningApiUrl, this.ConfigurationBuilder.ApplicationConfiguration.GeneralConfiguration.InstitutionInformationLocation);

            string returnValue = null;

            var request = new JsonInstitutionInformationRequest();
            request.InstitutionRequest.RequestData.InstitutionId = institutionId;

            ResponseWrapperClass<JsonInstitutionInformationResponse> institutionInformation = null;

            try
            {
                institutionInformation = await this.SendRequestToHub<JsonInstitutionInformationResponse>(request, requestUrl);
            }
            catch
            {
                //ignore exception
            }

            if (institutionInformation == null || institutionInformation.Response == null)
            {
                Logger.LogError(this, "Failed to parse server base url response.");
                return null;
            }

            var result = institutionInformation.Response.InstitutionResponse.Result;

            // Here an empty result counts as failure, as does the Failure constant. The versioning
            // and validation checks instead accept an empty result.
            if (string.IsNullOrEmpty(result) || result.Equals(JsonInstitutionInformationResponseConstants.Failure))
            {
                //get the response data so we can show proper error message
                var failedResponse = JsonSerializer.DeserializeResponse<JsonInstitutionInformationResponse<JsonInstitutionInformationResponseData>>(
                                            Encoding.UTF8.GetBytes(institutionInformation.RawResponse));
                Logger.LogError(this,
                                "Server returned failure message. Code: " + failedResponse.InstitutionResponse.ResponseData.Code + " message: " + failedResponse.InstitutionResponse.ResponseData.Message
                                );

                return null;
            }

            // On success ResponseData is a Base64 string of AES cipher text, so the raw body is
            // parsed again with a string payload type.
            var stringInstitutionInformationResponse = JsonSerializer.DeserializeResponse<JsonInstitutionInformationResponse<string>>(
                                        Encoding.UTF8.GetBytes(institutionInformation.RawResponse));

            // Decryption uses the same EncryptionKey as the requests. The plaintext is JSON for
            // JsonInstitutionInformationResponseData, whose JallaTiaUrl supplies the base URL.
            var decryptedBaseUrlResponse = AesCrypto.AesDecrypt(Convert.FromBase64String(stringInstitutionInformationResponse.InstitutionResponse.ResponseData), Encoding.UTF8.GetBytes(EncryptionKey));
            Logger.LogInformation(this, "Decrypted success response data is: " + Encoding.UTF8.GetString(decryptedBaseUrlResponse));
            returnValue = JsonSerializer.DeserializeResponse<JsonInstitutionInformationResponseData>(decryptedBaseUrlResponse).JallaTiaUrl; 

            Logger.LogInformation(this, "Base url accured from the server. Base url: " + returnValue);

            // A returned value ending in "hub" becomes "hub/"; a null or empty value is left
            // unchanged.
            if (!string.IsNullOrEmpty(returnValue))
            {
                if (!returnValue.EndsWith("/"))
                {
                    returnValue = returnValue + "/";
                }
            }

            // Saving is best effort: a false result or an exception is only logged, and the URL is
            // still returned for this call.
            try
            {
                var writeResult = false;

                using (var aaWinService = new AAWinService())
                {
                    writeResult = aaWinService.SaveBaseUrl(returnValue);
                }

                if (!writeResult)
                {
                    Logger.LogWarning(this, "Failed to write base url to the registry.");
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(this, "Exception caught while writing base url to registry.", ex);
            }

            return returnValue;
        }

        /// <summary>
        /// Posts a version request built from the institution ID and the registry version to the
        /// base URL plus the configured version endpoint. On success it decrypts the Base64
        /// ResponseData into JsonUpgradeResponseData. Every failure, thrown or reported, ends as
        /// null, which GetVersioningData uses to decide whether to refresh the base URL.
        /// </summary>
        private async Task<JsonUpgradeResponse> SendVersioningRequest(string institutionId, string baseUrl)
        {
            
            try
            {
                Logger.LogInformation(this, "Querying versioning data for Institution ID : " + institutionId);

                var requestUrl = CombineUrlParts(baseUrl, this.ConfigurationBuilder.ApplicationConfiguration.GeneralConfiguration.VersionInformationLocation);

                var request = new JsonVersionRequest();
                request.VersionRequestData.Parameters.InstitutionId = institutionId;
                // The installed version sent as AppManager is read from the registry on each call,
                // so it reflects the current installation.
                request.VersionRequestData.Parameters.CurrentVersionInfo.AppManager = RegistryReader.ReadFromRegistry(RegistryConstants.ElmerixRegistryRoot, RegistryConstants.Version);

                Logger.LogInformation(this, "Sending versioning request to Hub : " + requestUrl);

                ResponseWrapperClass<JsonUpgradeServerResponse> upgradeResponse = null;

                try
                {
                    // Exceptions from the send are swallowed here and leave upgradeResponse null
                    // for the check below.
                    upgradeResponse = await this.SendRequestToHub<JsonUpgradeServerResponse>(request, requestUrl);
                }
                catch
                {
                    // ignore exception, we know what to do
                }

                if (upgradeResponse == null || upgradeResponse.Response == null)
                {
                    Logger.LogError(this, "Failed to parse server versioning response.");
                    this.Logger.LogError(this, "Response from the Server was:" + upgradeResponse?.ToString());
                    return null;
                }

                var result = upgradeResponse.Response.VersionData.Result;
                // As with validation configuration, an empty result is accepted; only a different
                // non-empty value is a failure.
                if (!string.IsNullOrEmpty(result) && !result.Equals(ResponseSuccess))
                {
                    //get the response data so we can show proper error message
                    var failedResponse = JsonSerializer.DeserializeResponse<JsonUpgradeServerResponse<JsonUpgradeResponseData>>(
                                            Encoding.UTF8.GetBytes(upgradeResponse.RawResponse));
                    Logger.LogError(this, "Server returned failure message. Code: " + failedResponse.VersionData.ResponseData.Code + " message: " + failedResponse.VersionData.ResponseData.Message);
                    return null;
                }

                // The raw body is parsed again with a string ResponseData because a success
                // payload is encrypted text rather than an object.
                var responseFromApi = JsonSerializer.DeserializeResponse<JsonUpgradeServerResponse<string>>(
                                            Encoding.UTF8.GetBytes(upgradeResponse.RawResponse));

                var decryptedVersioningResult = AesCrypto.AesDecrypt(Convert.FromBase64String(responseFromApi.VersionData.ResponseData), Encoding.UTF8.GetBytes(EncryptionKey));
                Logger.LogInformation(this, "Decrypted success response data is: " + Encoding.UTF8.GetString(decryptedVersioningResult));
                
                var versioningResult = JsonSerializer.DeserializeResponse<JsonUpgradeResponseData>(decryptedVersioningResult);

                // The decrypted data replaces the string payload on the first parse result, so the
                // caller gets one JsonUpgradeResponse with typed ResponseData.
                upgradeResponse.Response.VersionData.ResponseData = versioningResult;

                return upgradeResponse.Response.VersionData;
            }
            catch (Exception ex)
            {
                Logger.LogException(this, "WebException caught while getting versioning data.", ex);
                return null;
            }
        }

        /// <summary>
        /// Joins two URL parts with exactly one '/'. "base/" and "/version" give "base/version", as
        /// do "base" and "version". A null argument throws.
        /// </summary>
        private string CombineUrlParts(string basePath, string endpointPath)
        {
            var baseUrlString = basePath.TrimEnd('/');
            var endpointUrlString = endpointPath.TrimStart('/');

            return baseUrlString + "/" + endpointUrlString;
        }

        /// <summary>
        /// Set by the constructor; every method logs through it, and the public setter allows
        /// replacing it later.
        /// </summary>
        public ILogger Logger { get; set; }
        /// <summary>
        /// Supplies the versioning, institution information and version information locations read
        /// by the base URL and versioning methods.
        /// </summary>
        public ConfigurationBuilder ConfigurationBuilder { get; set; }
    }
}
