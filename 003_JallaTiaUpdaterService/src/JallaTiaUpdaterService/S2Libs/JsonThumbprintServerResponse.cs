using System.Runtime.Serialization;

namespace JallaTiaUpdaterService.S2Libs
{
    [DataContract]
    public class JsonThumbprintServerResponse
    {
        [DataMember(Name = "thumbprint-response")]
        public JsonThumbprintResponse JsonThumbprintResponse { get; set; }
    }

    public class JsonThumbprintResponseConstants
    {
        public static string Success => "success";
        public static string Failure => "failure";
    }

    [DataContract]
    public class JsonThumbprintResponse
    {
        public JsonThumbprintResponse()
        {
            ThumbprintResponse = new JsonThumbprintResponseParameters();
        }

        [DataMember(Name = "fingerprint-response")]
        public JsonThumbprintResponseParameters ThumbprintResponse { get; set; }
    }

    [DataContract]
    public class JsonThumbprintResponseParameters
    {
        [DataMember(Name = "result")]
        public string Result { get; set; }
    }
    
    [DataContract]
    public class JsonThumbprintResponse<T>
    {
        public JsonThumbprintResponse()
        {
            ThumbprintResponse = new JsonThumbprintResponseParameters<T>();
        }

        [DataMember(Name = "fingerprint-response")]
        public JsonThumbprintResponseParameters<T> ThumbprintResponse { get; set; }
    }

    [DataContract]
    public class JsonThumbprintResponseParameters<T>
    {
        [DataMember(Name = "result")]
        public string Result { get; set; }
        [DataMember(Name = "response-data")]
        public T ResponseData { get; set; }
    }

    [DataContract]
    public class JsonThumbprintResponseData
    {
        [DataMember(Name = "fingerprint-algorithm")]
        public string ThumbprintAlgorithm { get; set; }
        [DataMember(Name = "fingerprint")]
        public string Thumbprint { get; set; }
        [DataMember(Name = "code")]
        public string Code { get; set; }
        [DataMember(Name = "message")]
        public string Message { get; set; }
    }
}
