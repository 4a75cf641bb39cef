/*
 * Groups optional blocks of extra client details under the keys sccm-info, local-applications,
 * citrix-info and wvd-info, each held by its own contract type.
 */
using System.Runtime.Serialization;

namespace BrataNo.Core.Common.Wrapper.DataRequest
{
	[DataContract]
	public class JsonAdditionalInfo
	{
		[DataMember(Name = "sccm-info")] public JsonSccmInfo JsonSccmInfo { get; set; }

		[DataMember(Name = "local-applications")] public JsonLocalApplications LocalApplications { get; set; }

		[DataMember(Name = "citrix-info")] public JsonCitrixInfo JSonCitrixInfo { get; set; }

		[DataMember(Name = "wvd-info")] public JsonWvdInfo JsonWvdInfo { get; set; }
	}
}
