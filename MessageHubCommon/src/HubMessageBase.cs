/*
 * The envelope every hub message derives from: the message name that receivers route on and the
 * contract version.
 */
using Newtonsoft.Json;

namespace MessageHubCommon
{
	public class HubMessageBase
	{
		[JsonConstructor]
		public HubMessageBase(int version, string message)
		{
			MessageVersion = version;
			Message = message;
		}

		[JsonProperty("message")]
		public string Message { get; set; }

		[JsonProperty("version")]
		public int MessageVersion { get; set; }
	}

	public class HubMessageResponseBase : HubMessageBase
	{
		public HubMessageResponseBase(int version, string message) : base(version, message)
		{
		}

		[JsonProperty("errormessage")]
		public string ErrorMessage { get; set; }
	}
}
