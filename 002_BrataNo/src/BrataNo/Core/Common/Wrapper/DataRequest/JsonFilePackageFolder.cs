/*
 * Argument of the install-file-package command: two folder strings, package-folder and
 * installation-folder, with lower-case property names.
 */
using System.Runtime.Serialization;

namespace BrataNo.Core.Common.Wrapper.DataRequest
{
	[DataContract]
	public class JsonFilePackageFolder
	{
		[DataMember(Name = "package-folder")] public string packageFolder { get; set; }

		[DataMember(Name = "installation-folder")] public string installationFolder { get; set; }
	}
}
