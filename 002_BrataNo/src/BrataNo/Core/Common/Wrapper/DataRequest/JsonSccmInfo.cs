using System.Runtime.Serialization;

namespace BrataNo.Core.Common.Wrapper.DataRequest
{
	[DataContract]
	public class JsonSccmInfo
	{
		[DataMember(Name = "sccm-installed")] public bool SccmInstalled { get; set; }

		[DataMember(Name = "available-applications")] public string[] AvailableApplications { get; set; }
	}
}
