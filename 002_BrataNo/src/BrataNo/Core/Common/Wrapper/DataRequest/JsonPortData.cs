/*
 * Argument of generate-and-save-port: a user SID string and a starting port, which reads as 0 when
 * absent.
 */
using System.Runtime.Serialization;

namespace BrataNo.Core.Common.Wrapper.DataRequest
{
	[DataContract]
	public class JsonPortData
	{
		[DataMember(Name = "user-sid")] public string userSid { get; set; }

		[DataMember(Name = "start-port")] public int startPort { get; set; }
	}
}
