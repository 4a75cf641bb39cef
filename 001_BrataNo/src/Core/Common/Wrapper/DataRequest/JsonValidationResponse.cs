/*
 * Data contracts for a JSON validation reply: JsonValidationServerResponse wraps
 * JsonValidationResponse under "validation-response", which holds a result string and a
 * "response-data" object with institution id, message and code. Only the DataMember names fix the
 * JSON keys; the C# property names never appear in the serialized text.
 */
using System.Runtime.Serialization;

namespace BrataNo.Core.Common.Wrapper.DataRequest
{
    [DataContract()]
    public class JsonValidationResponse
    {
        [DataMember(Name = "result")]
        public string Result
        {
            get;
            set;
        }
        [DataMember(Name = "response-data")]
        public JsonValidationResponseData ResponseData
        {
            get;
            set;
        }
    }

    [DataContract()]
    public class JsonValidationResponseData
    {
        [DataMember(Name = "institution-id")]
        public string InstitutionId
        {
            get;
            set;
        }
        [DataMember(Name = "message")]
        public string Message
        {
            get;
            set;
        }
        [DataMember(Name = "code")]
        public string Code
        {
            get;
            set;
        }
    }

    [DataContract()]
    public class JsonValidationServerResponse
    {
        [DataMember(Name = "validation-response")]
        public JsonValidationResponse ValidationResponse
        {
            get;
            set;
        }
    }
}
