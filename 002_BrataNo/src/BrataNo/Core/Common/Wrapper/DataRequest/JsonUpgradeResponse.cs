using System.Runtime.Serialization;

namespace BrataNo.Core.Common.Wrapper.DataRequest
{
	/// <summary>
	/// The hub's reply to a version request: {"version-response": {"result", "response-data"}}.
	/// On success "response-data" is Base64(AES(json of JsonUpgradeResponseData)).
	/// </summary>
	[DataContract]
	public class JsonUpgradeServerResponse
	{
		[DataMember(Name = "version-response")] public JsonUpgradeResponse VersionData { get; set; }
	}

	/// <summary>
	/// Generic form of the same envelope; T is the type of "response-data".
	/// </summary>
	[DataContract]
	public class JsonUpgradeServerResponse<T>
	{
		[DataMember(Name = "version-response")] public JsonUpgradeResponseParameters<T> VersionData { get; set; }
	}

	[DataContract]
	public class JsonUpgradeResponseParameters<T>
	{
		[DataMember(Name = "result")] public string Result { get; set; }

		[DataMember(Name = "response-data")] public T ResponseData { get; set; }
	}

	/// <summary>
	/// ResponseData is not read from the envelope (there it is ciphertext); it is set once the
	/// payload is decrypted.
	/// </summary>
	[DataContract]
	public class JsonUpgradeResponse
	{
		[DataMember(Name = "result")] public string Result { get; set; }

		public JsonUpgradeResponseData ResponseData { get; set; }
	}

	/// <summary>
	/// The versions of the client and of the third-party clients it installs, or a code and message
	/// on failure.
	/// </summary>
	[DataContract]
	public class JsonUpgradeResponseData
	{
		[DataMember(Name = "app-manager-win")] public JsonUpgradeAppData AppManager { get; set; }

		[DataMember(Name = "cloudpaging")] public JsonUpgradeAppData Cloudpaging { get; set; }

		[DataMember(Name = "vmware-view-win")] public JsonUpgradeAppData VmwareViewWin { get; set; }

		[DataMember(Name = "parallels-rdp-win")] public JsonUpgradeAppData ParallelsRdpWin { get; set; }

		[DataMember(Name = "remote-desktop-win")] public JsonUpgradeAppData RemoteDesktopWin { get; set; }

		[DataMember(Name = "code")] public string Code { get; set; }

		[DataMember(Name = "message")] public string Message { get; set; }
	}

	[DataContract]
	public class JsonUpgradeAppData
	{
		[DataMember(Name = "minimum-version")] public string MinimumVersion { get; set; }

		[DataMember(Name = "latest-version")] public string LatestVersion { get; set; }

		[DataMember(Name = "links")] public JsonUpgradeLinks Links { get; set; }
	}

	/// <summary>
	/// Download links of the 32-bit and the 64-bit installer.
	/// </summary>
	[DataContract]
	public class JsonUpgradeLinks
	{
		[DataMember(Name = "x86")] public string Link86 { get; set; }

		[DataMember(Name = "x64")] public string Link64 { get; set; }
	}
}
