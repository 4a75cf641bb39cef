using JallaTiaUpdaterService.S2Libs;
using BrataNo.Core.Common.Crypto;
using BrataNo.Core.Common.RegistryAccess;
using BrataNo.Core.Common.Wrapper.DataRequest;
using JallaTiaUpdaterService.Common;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading.Tasks;

namespace JallaTiaUpdaterService.Utilities.Http
{
    public class DownloadTokenResponse
    {
        public string TokenFilePath { get; set; }
        public string ApplicationGuid { get; set; }
    }

    public class DownloadRdpResponse
    {
        public string RdpFilePath { get; set; }
        public string UserId { get; set; }
    }

    public class ThumbprintResponseWrapper
    {
        public JsonThumbprintResponse Response { get; set; }
    }

    public class UpgradeResponseWrapper
    {
        public JsonUpgradeResponse Response { get; set; }
        public bool InstitutionIdExists { get; set; }
    }

    class ResponseWrapperClass<T>
    {
        public string RawResponse { get; set; }
        public T Response { get; set; }
    }

    /// <summary>
    /// Asks the hub at the registry's BaseUrl for the signing thumbprint of a file known by its MD5
    /// hash, posting the request as 002's hub client does: form field "message" holding
    /// Base64(AES(json)).
    /// </summary>
    public class HubHttpClient
    {
        private const string Message = "message";
        private const string EncryptionKey = "<encryption-key>";
        private const string FingerprintLocation = "api/client/get-fingerprint";

        /// <summary>
        /// The lower-case thumbprint, or null when there is no base URL or the hub does not know
        /// the file. Network errors reach the caller.
        /// </summary>
        public async Task<string> RetrieveThumbprintForFile(string md5)
        {
            string baseUrl = RegistryReader.ReadFromRegistry(RegistryConstants.ElmerixRegistryRoot, RegistryConstants.BaseUrl);
            if (string.IsNullOrEmpty(baseUrl))
            {
                EventLog.WriteEntry(EventLogCommon.S2UPDATER_SERVICE_LOG_SOURCE, "No hub base URL to verify the file with.", EventLogEntryType.Error);
                return null;
            }

            var request = new JsonThumbprintRequest();
            request.ThumbprintRequest.RequestData.Md5Hash = md5;
            var message = Convert.ToBase64String(AesCrypto.AesEncrypt(Serialize(request), Encoding.UTF8.GetBytes(EncryptionKey)));

            using (var client = new HttpClient())
            {
                var content = new FormUrlEncodedContent(new Dictionary<string, string> { { Message, message } });
                var response = await client.PostAsync(baseUrl.TrimEnd('/') + "/" + FingerprintLocation, content);
                if (!response.IsSuccessStatusCode)
                {
                    EventLog.WriteEntry(EventLogCommon.S2UPDATER_SERVICE_LOG_SOURCE, "Thumbprint request failed with " + response.StatusCode, EventLogEntryType.Error);
                    return null;
                }

                var reply = (JsonThumbprintResponse<JsonThumbprintResponseData>)new DataContractJsonSerializer(typeof(JsonThumbprintResponse<JsonThumbprintResponseData>))
                    .ReadObject(new MemoryStream(await response.Content.ReadAsByteArrayAsync()));
                var parameters = reply.ThumbprintResponse;
                if (parameters == null || parameters.ResponseData == null || !JsonThumbprintResponseConstants.Success.Equals(parameters.Result))
                {
                    EventLog.WriteEntry(EventLogCommon.S2UPDATER_SERVICE_LOG_SOURCE, "Hub refused the thumbprint: " + parameters?.ResponseData?.Code + " " + parameters?.ResponseData?.Message, EventLogEntryType.Error);
                    return null;
                }
                return parameters.ResponseData.Thumbprint?.ToLowerInvariant();
            }
        }

        private static byte[] Serialize(JsonThumbprintRequest request)
        {
            using (var stream = new MemoryStream())
            {
                new DataContractJsonSerializer(typeof(JsonThumbprintRequest)).WriteObject(stream, request);
                return stream.ToArray();
            }
        }
    }
}
