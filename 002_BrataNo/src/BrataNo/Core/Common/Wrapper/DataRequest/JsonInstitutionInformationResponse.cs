/*
 * Models the institution-response reply in two forms. The non-generic pair reads only result,
 * while the generic pair adds response-data of type T, for example
 * JsonInstitutionInformationResponseData with jallatia-url, code and message. Both constructors
 * create InstitutionResponse up front, so code building a response can set Result directly.
 */
using System.Runtime.Serialization;

namespace BrataNo.Core.Common.Wrapper.DataRequest
{
	/// <summary>
	/// Defines the two result strings, success and failure; Result is a plain string, so other
	/// values can still arrive.
	/// </summary>
	public class JsonInstitutionInformationResponseConstants
	{
		public static string Success
		{
			get { return "success"; }
		}

		public static string Failure
		{
			get { return "failure"; }
		}
	}

	[DataContract]
	public class JsonInstitutionInformationResponse
	{
		public JsonInstitutionInformationResponse()
		{
			InstitutionResponse = new JsonInstitutionInformationResponseParameters();
		}

		[DataMember(Name = "institution-response")]
		public JsonInstitutionInformationResponseParameters InstitutionResponse { get; set; }
	}

	[DataContract]
	public class JsonInstitutionInformationResponseParameters
	{
		[DataMember(Name = "result")] public string Result { get; set; }
	}

	[DataContract]
	public class JsonInstitutionInformationResponse<T>
	{
		public JsonInstitutionInformationResponse()
		{
			// ResponseData is left at default(T), which is null for reference types.
			InstitutionResponse = new JsonInstitutionInformationResponseParameters<T>();
		}

		[DataMember(Name = "institution-response")]
		public JsonInstitutionInformationResponseParameters<T> InstitutionResponse { get; set; }
	}

	[DataContract]
	public class JsonInstitutionInformationResponseParameters<T>
	{
		[DataMember(Name = "result")] public string Result { get; set; }

		[DataMember(Name = "response-data")] public T ResponseData { get; set; }
	}

	[DataContract]
	public class JsonInstitutionInformationResponseData
	{
		[DataMember(Name = "jallatia-url")]
		public string JallaTiaUrl { get; set; }

		[DataMember(Name = "code")] public string Code { get; set; }

		[DataMember(Name = "message")] public string Message { get; set; }
	}
}
