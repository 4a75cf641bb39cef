/*
 * Lists executables by full path under fullpath-exes, without the installer-key or registered-exe
 * lists of JsonLocalApplications.
 */
using System.Runtime.Serialization;

namespace BrataNo.Core.Common.Wrapper.DataRequest
{
	[DataContract]
	public class JsonConfigurationLocalApplications
	{
		[DataMember(Name = "fullpath-exes")] public string[] FullpathExes { get; set; }
	}
}
