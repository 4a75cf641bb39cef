using JallaTiaUpdaterService.S2Libs;
using BrataNo.Core.Common.Wrapper.DataRequest;
using System.Net.Http;
using System.Net.Http.Headers;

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
}
