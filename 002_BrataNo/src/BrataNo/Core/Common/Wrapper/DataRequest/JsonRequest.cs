/*
 * General incoming request that carries the plain JsonRequestBody under client-action-request,
 * with no launch-specific request-data.
 */
using System.Runtime.Serialization;

namespace BrataNo.Core.Common.Wrapper.DataRequest
{
	[DataContract]
	public class JsonRequest : JsonIncomingRequest
	{
		[DataMember(Name = "client-action-request")]
		public JsonRequestBody RequestBody { get; set; }
	}
}
