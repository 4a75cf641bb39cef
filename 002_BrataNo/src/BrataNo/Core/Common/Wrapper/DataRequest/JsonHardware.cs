using System.Runtime.Serialization;

namespace BrataNo.Core.Common.Wrapper.DataRequest
{
	[DataContract]
	public class JsonHardware
	{
		[DataMember(Name = "manufacturer")] public string Manufacturer { get; set; }

		[DataMember(Name = "model")] public string Model { get; set; }

		[DataMember(Name = "processor-count")] public int ProcessorCount { get; set; }
	}
}
