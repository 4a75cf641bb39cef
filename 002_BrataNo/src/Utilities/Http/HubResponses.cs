/*
 * Plain property bags for results from hub calls: file paths with identifiers for downloaded token
 * and RDP files, and wrappers that pair a core response object with extra data.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using Utilities.Json;

namespace Utilities.Http
{
    public class DownloadTokenResponse
    {
        public String TokenFilePath { get; set; }
        public String ApplicationGuid { get; set; }
    }

    public class DownloadRdpResponse
    {
        public String RdpFilePath { get; set; }
        public String UserId { get; set; }
    }

    public class ValidationConfigurationResponseWrapper
    {
        public BrataNo.Core.Common.Wrapper.DataRequest.JsonValidationConfigurationResponse Response { get; set; }
    }

    public class UpgradeResponseWrapper
    {
        public BrataNo.Core.Common.Wrapper.DataRequest.JsonUpgradeResponse Response { get; set; }
        public bool InstitutionIdExists { get; set; }
    }

    /// <summary>
    /// Keeps the raw response text alongside its deserialized form; being internal, it is usable
    /// only inside this assembly.
    /// </summary>
    internal class ResponseWrapperClass<T>
    {
        public String RawResponse { get; set; }
        public T Response { get; set; }
    }
}
