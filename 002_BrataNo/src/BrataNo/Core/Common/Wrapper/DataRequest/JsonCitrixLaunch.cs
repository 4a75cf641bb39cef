/*
 * Defines the contract types of the JsonCitrixLaunchRequest message, nested as
 * client-action-request, then request-data, then the four launch parameters.
 */
using System.Runtime.Serialization;

namespace BrataNo.Core.Common.Wrapper.DataRequest
{
	[DataContract]
	public class JsonCitrixLaunchParameters
	{
		[DataMember(Name = "server_host")]
		public string ServerHost { get; set; }

		[DataMember(Name = "resource_name")]
		public string ResourceName { get; set; }

		[DataMember(Name = "cmd_line_params")]
		public string CmdLineParams { get; set; }

		[DataMember(Name = "launch_method")]
		public string LaunchMethod { get; set; }
	}

	[DataContract]
	public class JsonCitrixLaunchRequest : JsonIncomingRequest
	{
		/// <summary>
		/// Declares its own RequestBody of the launch-specific body type, which hides the untagged
		/// base property, so only this one is serialized.
		/// </summary>
		[DataMember(Name = "client-action-request")]
		public JsonCitrixLaunchRequestBody RequestBody { get; set; }
	}

	[DataContract]
	public class JsonCitrixLaunchRequestBody : JsonRequestBody
	{
		[DataMember(Name = "request-data")] public JsonCitrixLaunchParameters Parameters { get; set; }
	}
}
