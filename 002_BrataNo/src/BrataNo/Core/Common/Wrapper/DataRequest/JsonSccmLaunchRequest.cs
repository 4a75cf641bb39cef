using System.Runtime.Serialization;

namespace BrataNo.Core.Common.Wrapper.DataRequest
{
	[DataContract]
	public class JsonSccmLaunchParameters
	{
		[DataMember(Name = "application-id")] public string ApplicationId { get; set; }

		[DataMember(Name = "revision-id")] public string RevisionId { get; set; }

		[DataMember(Name = "reboot-if-needed")] public bool RebootIfNeeded { get; set; }

		[DataMember(Name = "launch-executable")] public string LaunchExecutable { get; set; }
	}

	[DataContract]
	public class JsonSccmLaunchRequest : JsonIncomingRequest
	{
		[DataMember(Name = "client-action-request")]
		public JsonSccmLaunchRequestBody RequestBody { get; set; }
	}

	[DataContract]
	public class JsonSccmLaunchRequestBody : JsonRequestBody
	{
		[DataMember(Name = "request-data")] public JsonSccmLaunchParameters Parameters { get; set; }
	}
}
