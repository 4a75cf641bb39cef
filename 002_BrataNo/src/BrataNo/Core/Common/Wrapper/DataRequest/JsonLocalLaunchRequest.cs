/*
 * Defines the local launch request, nested as client-action-request, then request-data, then the
 * executable, its command-line parameters, its working directory and an installer key.
 */
using System.Runtime.Serialization;

namespace BrataNo.Core.Common.Wrapper.DataRequest
{
	[DataContract]
	public class JsonLocalLaunchParameters
	{
		[DataMember(Name = "launch-exe")] public string LaunchExe { get; set; }

		[DataMember(Name = "launch-parameters")]
		public string LaunchParameters { get; set; }

		[DataMember(Name = "working-directory")]
		public string WorkingDirectory { get; set; }

		[DataMember(Name = "installer-key")] public string InstallerKey { get; set; }
	}

	[DataContract]
	public class JsonLocalLaunchRequest : JsonIncomingRequest
	{
		/// <summary>
		/// Hides the untagged base RequestBody with the local-launch body type, so only this
		/// property is serialized.
		/// </summary>
		[DataMember(Name = "client-action-request")]
		public JsonLocalLaunchRequestBody RequestBody { get; set; }
	}

	[DataContract]
	public class JsonLocalLaunchRequestBody : JsonRequestBody
	{
		[DataMember(Name = "request-data")] public JsonLocalLaunchParameters Parameters { get; set; }
	}
}
