/*
 * Defines the JsonProtocolLaunchRequest message, nested as client-action-request, then
 * request-data, then message and product strings.
 */
using System.Runtime.Serialization;

namespace BrataNo.Core.Common.Wrapper.DataRequest
{
	[DataContract]
	public class JsonProtocolLaunchParameters
	{
		[DataMember(Name = "message")] public string Message { get; set; }

		[DataMember(Name = "product")] public string Product { get; set; }
	}

	[DataContract]
	public class JsonProtocolLaunchRequest : JsonIncomingRequest
	{
		/// <summary>
		/// Hides the untagged base RequestBody with the protocol body type.
		/// </summary>
		[DataMember(Name = "client-action-request")]
		public JsonProtocolLaunchRequestBody RequestBody { get; set; }
	}

	[DataContract]
	public class JsonProtocolLaunchRequestBody : JsonRequestBody
	{
		[DataMember(Name = "request-data")] public JsonProtocolLaunchParameters Parameters { get; set; }
	}
}
