/*
 * Abstract base shared by the incoming request types.
 */
using System.Runtime.Serialization;

namespace BrataNo.Core.Common.Wrapper.DataRequest
{
	[DataContract]
	public abstract class JsonIncomingRequest
	{
		/// <summary>
		/// Has no DataMember, so it is not serialized. Each shown subclass declares its own
		/// RequestBody, which hides this one, so code reading through a JsonIncomingRequest
		/// reference gets this property and not the subclass's.
		/// </summary>
		public JsonRequestBody RequestBody { get; set; }
	}
}
