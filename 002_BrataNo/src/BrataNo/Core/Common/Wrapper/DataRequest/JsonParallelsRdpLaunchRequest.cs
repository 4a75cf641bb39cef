/*
 * Defines the JsonParallelsRdpLaunchRequest message, nested as client-action-request, then
 * request-data, then a single tsclient-params string.
 */
using System.Runtime.Serialization;

namespace BrataNo.Core.Common.Wrapper.DataRequest
{
	[DataContract]
	public class JsonParallelsRdpLaunchParameters
	{
		[DataMember(Name = "tsclient-params")] public string tsClientParams { get; set; }
	}

	[DataContract]
	public class JsonParallelsRdpLaunchRequest : JsonIncomingRequest
	{
		/// <summary>
		/// Hides the untagged base RequestBody, so only this typed one is serialized.
		/// </summary>
		[DataMember(Name = "client-action-request")]
		public JsonParallelsRdpLaunchRequestBody RequestBody { get; set; }
	}

	[DataContract]
	public class JsonParallelsRdpLaunchRequestBody : JsonRequestBody
	{
		[DataMember(Name = "request-data")]
		public JsonParallelsRdpLaunchParameters Parameters { get; set; }
	}
}
