/*
 * Describes the client device and logged-on user for DeviceInfo in JsonDownloadResponseData, plus
 * nested hardware details. Every member is a string except os-architecture, which is an int, and
 * hardware, which is a nested type.
 */
using System.Runtime.Serialization;

namespace BrataNo.Core.Common.Wrapper.DataRequest
{
	[DataContract]
	public class JsonDeviceInfo
	{
		[DataMember(Name = "device-id")] public string DeviceId { get; set; }
		[DataMember(Name = "device-name")] public string DeviceName { get; set; }
		[DataMember(Name = "device-type")] public string DeviceType { get; set; }
		[DataMember(Name = "device-local-ip")] public string DeviceLocalIp { get; set; }
		[DataMember(Name = "logon-domain")] public string LogonDomain { get; set; }
		[DataMember(Name = "logon-username")] public string LogonUsername { get; set; }
		[DataMember(Name = "os-category")] public string OsCategory { get; set; }
		[DataMember(Name = "os-version")] public string OsVersion { get; set; }
		[DataMember(Name = "os-type")] public string OsType { get; set; }
		/// <summary>
		/// An int, so an absent value reads as 0 rather than null.
		/// </summary>
		[DataMember(Name = "os-architecture")] public int OsArchitecture { get; set; }
		[DataMember(Name = "institution-owned")] public string InstitutionOwned { get; set; }
		[DataMember(Name = "on-site-override")] public string OnSiteOverride { get; set; }
		/// <summary>
		/// EmitDefaultValue false leaves vdi-identifier out of the output while it is null; the
		/// other members keep the default emitting behaviour.
		/// </summary>
		[DataMember(Name = "vdi-identifier", EmitDefaultValue = false)] public string VdiIdentifier { get; set; }

		[DataMember(Name = "hardware")] public JsonHardware Hardware { get; set; }
	}
}
