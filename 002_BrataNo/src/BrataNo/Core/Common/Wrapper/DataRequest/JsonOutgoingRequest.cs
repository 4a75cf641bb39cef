/*
 * Empty base for outgoing messages; serialized on its own, it gives an empty JSON object.
 */
using System.Runtime.Serialization;

namespace BrataNo.Core.Common.Wrapper.DataRequest
{
	[DataContract]
	public class JsonOutgoingRequest
	{
	}
}
