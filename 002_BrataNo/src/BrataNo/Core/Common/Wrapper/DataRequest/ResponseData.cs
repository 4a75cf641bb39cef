/*
 * Models the remote desktop launch reply, wrapped under microsoft-wvd-launch-response: a result
 * string plus response-data holding an rdp-contents string, a content length and a username.
 */
using System.Runtime.Serialization;

namespace BrataNo.Core.Common.Wrapper.DataRequest
{
	[DataContract]
	public class JsonRemoteDesktopLaunchResponse
	{
		[DataMember(Name = "result")] public string Result { get; set; }

		[DataMember(Name = "response-data")]
		public JsonRemoteDesktopLaunchResponseData ResponseData { get; set; }
	}

	[DataContract]
	public class JsonRemoteDesktopLaunchResponseData
	{
		[DataMember(Name = "rdp-contents")] public string RdpContents { get; set; }

		/// <summary>
		/// An int, so an absent content-length reads as 0.
		/// </summary>
		[DataMember(Name = "content-length")] public int ContentLength { get; set; }

		[DataMember(Name = "username")] public string Username { get; set; }
	}

	[DataContract]
	public class JsonRemoteDesktopLaunchServerResponse
	{
		[DataMember(Name = "microsoft-wvd-launch-response")]
		public JsonRemoteDesktopLaunchResponse LaunchResponse { get; set; }
	}
}
