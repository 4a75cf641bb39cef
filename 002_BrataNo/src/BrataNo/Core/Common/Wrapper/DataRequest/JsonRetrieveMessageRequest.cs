using System.Runtime.Serialization;

namespace BrataNo.Core.Common.Wrapper.DataRequest
{
	/// <summary>
	/// Where the hub keeps a client message too long for the request URL, and its id there.
	/// </summary>
	[DataContract]
	public class JsonRetrieveMessageParameters
	{
		[DataMember(Name = "message-id")] public string MessageId { get; set; }

		[DataMember(Name = "request-url")] public string RequestUrl { get; set; }
	}

	[DataContract]
	public class JsonRetrieveMessageRequest : JsonIncomingRequest
	{
		[DataMember(Name = "client-action-request")]
		public JsonRetrieveMessageRequestBody RequestBody { get; set; }
	}

	[DataContract]
	public class JsonRetrieveMessageRequestBody : JsonRequestBody
	{
		[DataMember(Name = "request-data")] public JsonRetrieveMessageParameters Parameters { get; set; }
	}
}
