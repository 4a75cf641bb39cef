/*
 * Identifies a single launch: session, launch, delivery-method, application, provision and
 * upgrade-license ids, plus a checksum, a user identity and a nullable headless flag. Keys here
 * use underscores, unlike the hyphenated keys of the surrounding types.
 */
using System.Runtime.Serialization;

namespace BrataNo.Core.Common.Wrapper.DataRequest
{
	[DataContract]
	public class JsonLaunchData
	{
		[DataMember(Name = "headless")] public bool? HeadLess { get; set; }

		[DataMember(Name = "session_id")] public string SessionId { get; set; }
		[DataMember(Name = "launch_id")] public string LaunchId { get; set; }
		[DataMember(Name = "delivery_method_id")] public string DeliveryMethodId { get; set; }
		/// <summary>
		/// Carried under application_id, so the property name does not match the key.
		/// </summary>
		[DataMember(Name = "application_id")] public string LicenseGuid { get; set; }
		[DataMember(Name = "provision_id")] public string ProvisionId { get; set; }
		[DataMember(Name = "checksum")] public string Checksum { get; set; }
		[DataMember(Name = "user_identity")] public string UserIdentity { get; set; }
		[DataMember(Name = "upgrade_license_guid")] public string UpgradeLicenseGuid { get; set; }
	}
}
