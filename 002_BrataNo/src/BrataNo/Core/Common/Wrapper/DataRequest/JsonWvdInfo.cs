using System.Collections.Generic;
using System.Runtime.Serialization;

namespace BrataNo.Core.Common.Wrapper.DataRequest
{
	/// <summary>
	/// The Windows Virtual Desktop feeds the user subscribed to, with their resources.
	/// </summary>
	[DataContract]
	public class JsonWvdInfo
	{
		[DataMember(Name = "subscriptions")] public List<JsonWvdSubscriptions> WvdSubscriptions { get; set; }
	}

	[DataContract]
	public class JsonWvdSubscriptions
	{
		[DataMember(Name = "display-name")] public string DisplayName { get; set; }

		[DataMember(Name = "feed-url")] public string FeedUrl { get; set; }

		[DataMember(Name = "tenant-url")] public string TenantUrl { get; set; }

		[DataMember(Name = "user-id")] public string UserId { get; set; }

		[DataMember(Name = "client-id")] public string ClientId { get; set; }

		[DataMember(Name = "available-resources")] public List<JsonWvdAvailableResources> AvailableResources { get; set; }
	}

	[DataContract]
	public class JsonWvdAvailableResources
	{
		[DataMember(Name = "resource-id")] public string ResourceId { get; set; }

		[DataMember(Name = "display-name")] public string DisplayName { get; set; }
	}
}
