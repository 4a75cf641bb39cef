using System.Runtime.Serialization;

namespace BrataNo.Core.Common.Wrapper.DataRequest
{
	/// <summary>
	/// The fields every incoming request carries; each request type adds its own "request-data".
	/// </summary>
	[DataContract]
	public class JsonRequestBody
	{
		[DataMember(Name = "message-format")] public string MessageFormat { get; set; }

		[DataMember(Name = "action")] public string Action { get; set; }

		[DataMember(Name = "application-type")] public string ApplicationType { get; set; }

		[DataMember(Name = "institution-id")] public string InstitutionId { get; set; }
	}
}
