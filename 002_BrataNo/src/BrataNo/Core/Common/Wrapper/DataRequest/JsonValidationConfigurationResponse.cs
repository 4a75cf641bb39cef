using System.Runtime.Serialization;

namespace BrataNo.Core.Common.Wrapper.DataRequest
{
	/// <summary>
	/// The hub's validation configuration: {"configuration-response": {"result", "response-data"}}.
	/// </summary>
	[DataContract]
	public class JsonValidationConfigurationServerResponse
	{
		[DataMember(Name = "configuration-response")]
		public JsonValidationConfigurationResponse ConfigurationResponse { get; set; }
	}

	[DataContract]
	public class JsonValidationConfigurationServerResponse<T>
	{
		[DataMember(Name = "configuration-response")]
		public JsonValidationConfigurationResponseParameters<T> ConfigurationResponse { get; set; }
	}

	[DataContract]
	public class JsonValidationConfigurationResponseParameters<T>
	{
		[DataMember(Name = "result")] public string Result { get; set; }

		[DataMember(Name = "response-data")] public T ResponseData { get; set; }
	}

	[DataContract]
	public class JsonValidationConfigurationResponse
	{
		[DataMember(Name = "result")] public string Result { get; set; }

		[DataMember(Name = "response-data")] public JsonValidationConfigurationResponseData ResponseData { get; set; }
	}

	/// <summary>
	/// What the client is to report, or a code and message on failure.
	/// </summary>
	[DataContract]
	public class JsonValidationConfigurationResponseData
	{
		[DataMember(Name = "additional-info")] public JsonConfigurationAdditionalInfo AdditionalInfo { get; set; }

		[DataMember(Name = "code")] public string Code { get; set; }

		[DataMember(Name = "message")] public string Message { get; set; }
	}
}
