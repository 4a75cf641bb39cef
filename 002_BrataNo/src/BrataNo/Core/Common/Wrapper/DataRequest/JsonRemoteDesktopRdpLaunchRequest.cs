/*
 * Defines the JsonRemoteDesktopRdpLaunchRequest message, nested as client-action-request, then
 * request-data, then feed-url, tenant-id and user-id strings.
 */
using System.Runtime.Serialization;

namespace BrataNo.Core.Common.Wrapper.DataRequest
{
	[DataContract]
	public class JsonRemoteDesktopRdpLaunchParameters
	{
		[DataMember(Name = "feed-url")] public string FeedUrl { get; set; }

		[DataMember(Name = "tenant-id")] public string TenantId { get; set; }

		[DataMember(Name = "user-id")] public string UserId { get; set; }
	}

	[DataContract]
	public class JsonRemoteDesktopRdpLaunchRequest : JsonIncomingRequest
	{
		/// <summary>
		/// Hides the untagged base RequestBody; code holding a JsonIncomingRequest reference sees
		/// the base property instead of this one.
		/// </summary>
		[DataMember(Name = "client-action-request")]
		public JsonRemoteDesktopRdpLaunchRequestBody RequestBody { get; set; }
	}

	[DataContract]
	public class JsonRemoteDesktopRdpLaunchRequestBody : JsonRequestBody
	{
		[DataMember(Name = "request-data")]
		public JsonRemoteDesktopRdpLaunchParameters Parameters { get; set; }
	}
}
