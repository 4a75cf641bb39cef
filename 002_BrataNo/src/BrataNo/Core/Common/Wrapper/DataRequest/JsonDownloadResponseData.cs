/*
 * Forms the response-data of a client action reply: a prerequisite-launch flag, the launch data
 * and the device description.
 */
using System.Runtime.Serialization;

namespace BrataNo.Core.Common.Wrapper.DataRequest
{
	[DataContract]
	public class JsonDownloadResponseData
	{
		/// <summary>
		/// Nullable, so a missing value stays distinct from false.
		/// </summary>
		[DataMember(Name = "prerequisite-launch")]
		public bool? PrerequisiteLaunch { get; set; }

		[DataMember(Name = "launch-data")] public JsonLaunchData LaunchData { get; set; }
		[DataMember(Name = "device-info")] public JsonDeviceInfo DeviceInfo { get; set; }
	}
}
