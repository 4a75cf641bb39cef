/*
 * Pairs two version strings, carried under app-manager-win and cloudpaging; the key for AppManager
 * differs from its property name.
 */
using System.Runtime.Serialization;

namespace BrataNo.Core.Common.Wrapper.DataRequest
{
	[DataContract]
	public class JsonCurrentVersionInfo
	{
		[DataMember(Name = "app-manager-win")] public string AppManager { get; set; }

		[DataMember(Name = "cloudpaging")] public string Cloudpaging { get; set; }
	}
}
