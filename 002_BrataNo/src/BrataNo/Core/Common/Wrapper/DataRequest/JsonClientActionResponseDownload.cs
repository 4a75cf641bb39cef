/*
 * Holds one client action reply: an action string, its download response data and a long
 * timestamp; JsonDownloadTokenRequest sends it under client-action-response.
 */
using System.Runtime.Serialization;

namespace BrataNo.Core.Common.Wrapper.DataRequest
{
	[DataContract]
	public class JsonClientActionResponseDownload
	{
		[DataMember(Name = "action")] public string Action { get; set; }
		[DataMember(Name = "response-data")] public JsonDownloadResponseData ResponseData { get; set; }
		[DataMember(Name = "timestamp")] public long Timestamp { get; set; }
	}
}
