/*
 * Declares an empty serializable data contract type with no members.
 */
using System.Runtime.Serialization;

namespace BrataNo.Core.Common.Wrapper.DataRequest
{
    [DataContract]
    public class JsonOutgoingRequest
    {
    }
}
