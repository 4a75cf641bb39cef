namespace BrataNo.Core.Common.Wrapper.DataRequest
{
	/// <summary>
	/// The URI schemes a protocol launch may open, per product.
	/// </summary>
	public class JsonUriSchema
	{
		public static string Vmware => "vmware-view://";

		public static string ParallelsTuxClient => "tuxclient://";

		public static string ParallelsPrlClient => "prlclient://";
	}
}
