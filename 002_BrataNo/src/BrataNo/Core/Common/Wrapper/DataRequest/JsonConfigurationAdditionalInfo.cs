/*
 * Configuration-side counterpart of the local-applications key in JsonAdditionalInfo, whose type
 * here carries only full-path executables.
 */
using System.Runtime.Serialization;

namespace BrataNo.Core.Common.Wrapper.DataRequest
{
	[DataContract]
	public class JsonConfigurationAdditionalInfo
	{
		[DataMember(Name = "local-applications")]
		public JsonConfigurationLocalApplications LocalApplications { get; set; }
	}
}
