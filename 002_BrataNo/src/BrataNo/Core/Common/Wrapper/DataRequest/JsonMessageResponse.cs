/*
 * Models the message-response reply: a result string and response-data with client-message, code
 * and message strings. JsonMessageResponseConstants gives success and failure, the same literals
 * as the institution response constants but in a separate class.
 */
using System.Runtime.Serialization;

namespace BrataNo.Core.Common.Wrapper.DataRequest
{
	public class JsonMessageResponseConstants
	{
		public static string Success
		{
			get { return "success"; }
		}

		public static string Failure
		{
			get { return "failure"; }
		}
	}

	[DataContract]
	public class JsonMessageResponse
	{
		[DataMember(Name = "message-response")]
		public JsonMessageResponseBody ResponseBody { get; set; }
	}

	[DataContract]
	public class JsonMessageResponseBody
	{
		[DataMember(Name = "result")] public string Result { get; set; }

		/// <summary>
		/// The property is named Parameters although its key is response-data.
		/// </summary>
		[DataMember(Name = "response-data")]
		public JsonMessageResponseParameters Parameters { get; set; }
	}

	[DataContract]
	public class JsonMessageResponseParameters
	{
		[DataMember(Name = "client-message")] public string ClientMessage { get; set; }

		[DataMember(Name = "code")] public string Code { get; set; }

		[DataMember(Name = "message")] public string Message { get; set; }
	}
}
