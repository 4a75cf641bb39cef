/*
 * Describes one launch dependency: application type, launch URL, application and license GUIDs,
 * launch agent and command, with nested launch data and upgrade details.
 */
using System.Runtime.Serialization;

namespace BrataNo.Core.Common.Wrapper.DataRequest
{
	[DataContract]
	public class JsonLaunchDependency
	{
		/// <summary>
		/// Not a DataMember, so it is never read from or written to JSON and exists only in memory.
		/// </summary>
		public bool? Initialized { get; set; }

		[DataMember(Name = "application-type")]
		public string ApplicationType { get; set; }

		[DataMember(Name = "launch-url")] public string LaunchUrl { get; set; }

		[DataMember(Name = "application-guid")]
		public string ApplicationGuid { get; set; }

		[DataMember(Name = "license-guid")] public string LicenseGuid { get; set; }

		[DataMember(Name = "launch-agent")] public string LaunchAgent { get; set; }

		[DataMember(Name = "launch-command")] public string LaunchCommand { get; set; }

		[DataMember(Name = "launch-data")] public JsonLaunchData LaunchData { get; set; }

		[DataMember(Name = "upgrade")] public JsonVirtualLaunchUpgrade Upgrade { get; set; }
	}
}
