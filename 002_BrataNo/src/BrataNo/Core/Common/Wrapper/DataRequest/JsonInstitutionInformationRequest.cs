/*
 * Builds the get-details institution request. Each constructor creates the next level down, so new
 * JsonInstitutionInformationRequest() already yields institution-request with action get-details
 * and an empty request-data. The caller then only sets
 * InstitutionRequest.RequestData.InstitutionId before serializing.
 */
using System.Runtime.Serialization;

namespace BrataNo.Core.Common.Wrapper.DataRequest
{
	public class JsonInstitutionInformationRequestConstants
	{
		/// <summary>
		/// A static property rather than a const, so it returns the same literal on each call but
		/// cannot serve as a switch case label.
		/// </summary>
		public static string GetDetails
		{
			get { return "get-details"; }
		}
	}

	[DataContract]
	public class JsonInstitutionInformationRequest
	{
		public JsonInstitutionInformationRequest()
		{
			InstitutionRequest = new JsonInstitutionInformationRequestParameters();
		}

		[DataMember(Name = "institution-request")]
		public JsonInstitutionInformationRequestParameters InstitutionRequest { get; set; }
	}

	[DataContract]
	public class JsonInstitutionInformationRequestParameters
	{
		public JsonInstitutionInformationRequestParameters()
		{
			Action = JsonInstitutionInformationRequestConstants.GetDetails;
			RequestData = new JsonInstitutionInformationRequestData();
		}

		[DataMember(Name = "action")] public string Action { get; set; }

		[DataMember(Name = "request-data")] public JsonInstitutionInformationRequestData RequestData { get; set; }
	}

	[DataContract]
	public class JsonInstitutionInformationRequestData
	{
		[DataMember(Name = "institution-id")] public string InstitutionId { get; set; }
	}
}
