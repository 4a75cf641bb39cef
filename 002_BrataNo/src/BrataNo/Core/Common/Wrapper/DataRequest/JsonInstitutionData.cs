/*
 * Argument of save-institution-id-and-url: an institution id and a base URL, both strings under
 * hyphenated keys.
 */
using System.Runtime.Serialization;

namespace BrataNo.Core.Common.Wrapper.DataRequest
{
	[DataContract]
	public class JsonInstitutionData
	{
		[DataMember(Name = "institution-id")] public string institutionId { get; set; }

		[DataMember(Name = "base-url")] public string baseUrl { get; set; }
	}
}
