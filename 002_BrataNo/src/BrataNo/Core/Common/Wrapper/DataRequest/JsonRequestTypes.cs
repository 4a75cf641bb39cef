/*
 * Holds the string constants for request kinds, launch kinds and product kinds in three classes.
 * Each value is a static property returning a fixed literal, so it cannot appear as a switch case
 * label, and callers compare with string equality instead.
 */
namespace BrataNo.Core.Common.Wrapper.DataRequest
{
	public class JsonRequestTypes
	{
		public static string ValidateRequest
		{
			get { return "validate"; }
		}

		public static string LaunchRequest
		{
			get { return "application-launch"; }
		}

		public static string GetLaunchInfoRequest
		{
			get { return "get-launch-info"; }
		}

		public static string MultilaunchRequest
		{
			get { return "multi-launch"; }
		}

		public static string RetrieveMessage
		{
			get { return "retrieve-message"; }
		}
	}

	public class JsonLaunchRequestTypes
	{
		public static string LocalLaunch
		{
			get { return "local"; }
		}

		public static string LocalLaunchAppPath
		{
			get { return "local-app-path"; }
		}

		public static string LocalLaunchInstallerKey
		{
			get { return "local-installer-key"; }
		}

		public static string SccmLaunch
		{
			get { return "sccm"; }
		}

		/// <summary>
		/// The literal jukebox is the same word that prefixes the jukebox-launch-response key of
		/// JsonLaunchServerResponse.
		/// </summary>
		public static string CloudpagingLaunch
		{
			get { return "jukebox"; }
		}

		public static string ProtocolLaunch
		{
			get { return "protocol"; }
		}

		public static string ParallelsRdpLaunch
		{
			get { return "parallels-rdp-win"; }
		}

		public static string CitrixLaunch
		{
			get { return "citrix-resource"; }
		}

		/// <summary>
		/// The literal microsoft-wvd matches the prefix of the microsoft-wvd-launch-response key in
		/// JsonRemoteDesktopLaunchServerResponse.
		/// </summary>
		public static string RemoteDesktopLaunch
		{
			get { return "microsoft-wvd"; }
		}
	}

	public class JsonRequestProductType
	{
		public static string Vmware
		{
			get { return "vmware-view"; }
		}

		public static string Parallels
		{
			get { return "parallels-rdp"; }
		}
	}
}
