/*
 * Outer envelope that wraps a JsonLaunchResponse under the jukebox-launch-response key.
 */
using System.Runtime.Serialization;

namespace BrataNo.Core.Common.Wrapper.DataRequest
{
	[DataContract]
	public class JsonLaunchServerResponse
	{
		[DataMember(Name = "jukebox-launch-response")]
		public JsonLaunchResponse LaunchResponse { get; set; }
	}
}
