/*
 * Maps command keys to their arguments so one JSON object can carry any mix of client commands.
 * Four keys are plain flags, nine carry a single string, and installFilePackage,
 * saveInstitutionIdAndUrl and generateAndSavePort carry structured arguments defined in their own
 * types. A key absent from the input leaves its property at the default, which is false for flags
 * and null for the rest.
 */
using System.Runtime.Serialization;

namespace BrataNo.Core.Common.Wrapper.DataRequest
{
	[DataContract]
	public class JsonAppCommands
	{
		[DataMember(Name = "kill-all-auth-man-svr")]
		public bool killAllAuthManSvr { get; set; }

		[DataMember(Name = "set-up-citrix-registry")]
		public bool setUpCitrixRegistry { get; set; }

		[DataMember(Name = "update-version")] public string updateVersion { get; set; }

		[DataMember(Name = "generate-and-save-guid")]
		public bool generateAndSaveGuid { get; set; }

		[DataMember(Name = "install-file-package")]
		public JsonFilePackageFolder installFilePackage { get; set; }

		[DataMember(Name = "install-parallels")]
		public string installParallels { get; set; }

		[DataMember(Name = "install-player")] public string installPlayer { get; set; }

		[DataMember(Name = "install-vmware")] public string installVmware { get; set; }

		[DataMember(Name = "save-base-url")] public string saveBaseUrl { get; set; }

		[DataMember(Name = "save-institution-id-and-url")]
		public JsonInstitutionData saveInstitutionIdAndUrl { get; set; }

		[DataMember(Name = "uninstall-upgrade-app")]
		public bool uninstallUpgradeApp { get; set; }

		[DataMember(Name = "update-player")] public string updatePlayer { get; set; }

		[DataMember(Name = "install-remote-desktop")]
		public string installRemoteDesktop { get; set; }

		/// <summary>
		/// Takes a user SID and a starting port number, as laid out in JsonPortData.
		/// </summary>
		[DataMember(Name = "generate-and-save-port")]
		public JsonPortData generateAndSavePort { get; set; }

		[DataMember(Name = "delete-port-association")]
		public string deletePortAssociation { get; set; }

		[DataMember(Name = "refresh-port-association-access-time")]
		public string refreshPortAssociationAccessTime { get; set; }
	}
}
