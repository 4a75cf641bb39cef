using System.Runtime.Serialization;

namespace BrataNo.Core.Common.Wrapper.DataRequest
{
	[DataContract]
	public class JsonValidateParameters
	{
		[DataMember(Name = "session-id")] public string SessionId { get; set; }

		[DataMember(Name = "return-url")] public string ReturnUrl { get; set; }

		[DataMember(Name = "base-url")] public string BaseUrl { get; set; }

		[DataMember(Name = "configuration-url")] public string ConfigurationUrl { get; set; }
	}

	[DataContract]
	public class JsonValidateRequest : JsonIncomingRequest
	{
		[DataMember(Name = "client-action-request")]
		public JsonValidateRequestBody RequestBody { get; set; }
	}

	[DataContract]
	public class JsonValidateRequestBody : JsonRequestBody
	{
		[DataMember(Name = "request-data")] public JsonValidateParameters Parameters { get; set; }
	}
}
