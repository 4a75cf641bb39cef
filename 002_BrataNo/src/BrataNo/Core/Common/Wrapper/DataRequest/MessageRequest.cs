/*
 * Builds the message request. Each constructor creates the level below, so new
 * JsonMessageRequest() yields message-request with action get-request-message and an empty
 * request-data, and the caller sets RequestBody.Parameters.MessageId.
 */
using System.Runtime.Serialization;

namespace BrataNo.Core.Common.Wrapper.DataRequest
{
	[DataContract]
	public class JsonMessageRequest
	{
		public JsonMessageRequest()
		{
			RequestBody = new JsonMessageRequestBody();
		}

		[DataMember(Name = "message-request")] public JsonMessageRequestBody RequestBody { get; set; }
	}

	[DataContract]
	public class JsonMessageRequestBody
	{
		public JsonMessageRequestBody()
		{
			Parameters = new JsonMessageRequestParameters();
			// The action is an inline literal, not taken from JsonRequestTypes, whose
			// RetrieveMessage is the different string retrieve-message.
			Action = "get-request-message";
		}

		[DataMember(Name = "action")] public string Action { get; set; }

		[DataMember(Name = "request-data")] public JsonMessageRequestParameters Parameters { get; set; }
	}

	[DataContract]
	public class JsonMessageRequestParameters
	{
		[DataMember(Name = "message-id")] public string MessageId { get; set; }
	}
}
