/*
 * Outgoing message whose only member wraps a JsonClientActionResponseDownload under the
 * client-action-response key.
 */
using System.Runtime.Serialization;

namespace BrataNo.Core.Common.Wrapper.DataRequest
{
	[DataContract]
	public class JsonDownloadTokenRequest : JsonOutgoingRequest
	{
		[DataMember(Name = "client-action-response")]
		public JsonClientActionResponseDownload ClientActionResponse { get; set; }
	}
}
