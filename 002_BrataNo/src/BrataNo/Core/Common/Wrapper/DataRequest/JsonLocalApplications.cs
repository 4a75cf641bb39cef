/*
 * Lists local applications as three string arrays (installer keys, registered executables and
 * full-path executables) under the local-applications key of JsonAdditionalInfo.
 */
using System.Runtime.Serialization;

namespace BrataNo.Core.Common.Wrapper.DataRequest
{
	[DataContract]
	public class JsonLocalApplications
	{
		[DataMember(Name = "installer-keys")] public string[] InstallerKeys { get; set; }

		[DataMember(Name = "registered-exes")] public string[] RegisteredExes { get; set; }

		[DataMember(Name = "fullpath-exes")] public string[] FullpathExes { get; set; }
	}
}
