/*
 * Describes the citrix-info block of JsonAdditionalInfo: whether the receiver is installed, its
 * version string, and a map from string keys to string arrays of available resources.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace BrataNo.Core.Common.Wrapper.DataRequest
{
	[DataContract]
	public class JsonCitrixInfo
	{
		[DataMember(Name = "receiver-installed")]
		public bool ReceiverInstalled { get; set; }

		[DataMember(Name = "receiver-version")]
		public string ReceiverVersion { get; set; }

		[DataMember(Name = "available-resources")]
		public Dictionary<string, string[]> AvailableResources { get; set; }
	}
}
