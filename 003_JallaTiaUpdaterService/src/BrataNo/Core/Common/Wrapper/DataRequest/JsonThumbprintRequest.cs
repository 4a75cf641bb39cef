using System.Runtime.Serialization;

namespace BrataNo.Core.Common.Wrapper.DataRequest
{
    /// <summary>
    /// Holds the action strings the server matches on, so changing the text changes the request.
    /// </summary>
    public class JsonThumbprintRequestConstants
    {
        public static string GetFingerprint { get { return "get-fingerprint"; } }
    }

    // POCO class for Thumbprint Request. Class name can be anything
    [DataContract]
    public class JsonThumbprintRequest
    {
        /// <summary>
        /// Builds the nested parameters up front so a new request serializes with its action
        /// already set.
        /// </summary>
        public JsonThumbprintRequest()
        {
            ThumbprintRequest = new JsonThumbprintRequestParameters();
        }

        // Tag name as 'fingerprint-request'
        [DataMemberAttribute(Name = "fingerprint-request")]
        public JsonThumbprintRequestParameters ThumbprintRequest { get; set; }
    }

    /// <summary>
    /// The default constructor fills in the get-fingerprint action and an empty data block, leaving
    /// only the hash to set.
    /// </summary>
    [DataContract]
    public class JsonThumbprintRequestParameters
    {
        public JsonThumbprintRequestParameters()
        {
            Action = JsonThumbprintRequestConstants.GetFingerprint;
            RequestData = new JsonThumbprintRequestData();
        }

        // Tag name as 'action'
        [DataMember(Name = "action")]
        public string Action { get; set; }

        // Tag name as 'request-data' 
        [DataMember(Name = "request-data")]
        public JsonThumbprintRequestData RequestData { get; set; }
    }

    /// <summary>
    /// The hash goes out as the text in Md5Hash; a null value is still written out under
    /// "md5-hash".
    /// </summary>
    [DataContract]
    public class JsonThumbprintRequestData
    {
        // Tag name as 'md5-hash'
        [DataMember(Name = "md5-hash")]
        public string Md5Hash { get; set; }
    }
}
