/*
 * Result of a launch reply: a result string plus response-data carrying the token contents, an
 * application GUID, a content length, and code and message strings.
 */
using System.Runtime.Serialization;

namespace BrataNo.Core.Common.Wrapper.DataRequest
{
	[DataContract]
	public class JsonLaunchResponse
	{
		[DataMember(Name = "result")] public string Result { get; set; }

		[DataMember(Name = "response-data")]
		public JsonLaunchResponseData ResponseData { get; set; }
	}

	[DataContract]
	public class JsonLaunchResponseData
	{
		[DataMember(Name = "token-contents")] public string TokenContents { get; set; }

		[DataMember(Name = "cp-application-guid")]
		public string CpApplicationGuid { get; set; }

		/// <summary>
		/// An int, so an absent content-length reads as 0.
		/// </summary>
		[DataMember(Name = "content-length")] public int ContentLength { get; set; }

		[DataMember(Name = "code")] public string Code { get; set; }

		[DataMember(Name = "message")] public string Message { get; set; }
	}
}
