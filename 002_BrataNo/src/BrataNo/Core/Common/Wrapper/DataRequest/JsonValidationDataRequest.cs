using System.Runtime.Serialization;

namespace BrataNo.Core.Common.Wrapper.DataRequest
{
	/// <summary>
	/// The client's answer to a validate request, posted to the hub's validation return URL.
	/// </summary>
	[DataContract]
	public class JsonValidationDataRequest : JsonOutgoingRequest
	{
		[DataMember(Name = "client-action-response")] public JsonClientActionResponse ClientActionResponse { get; set; }

		[DataMember(Name = "timestamp")] public long Timestamp { get; set; }
	}

	[DataContract]
	public class JsonClientActionResponse
	{
		[DataMember(Name = "action")] public string Action { get; set; }

		[DataMember(Name = "result")] public string Result { get; set; }

		[DataMember(Name = "response-data")] public JsonValidationData JsonValidationData { get; set; }
	}

	/// <summary>
	/// On success the session with the device and its applications; on failure only the message.
	/// </summary>
	[DataContract]
	public class JsonValidationData
	{
		[DataMember(Name = "session-id")] public string SessionId { get; set; }

		[DataMember(Name = "message", EmitDefaultValue = false)] public string Message { get; set; }

		[DataMember(Name = "device-info")] public JsonDeviceInfo JsonDeviceInfo { get; set; }

		[DataMember(Name = "additional-info")] public JsonAdditionalInfo JsonAdditionalInfo { get; set; }
	}
}
