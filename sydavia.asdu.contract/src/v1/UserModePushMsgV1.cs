/*
 * Asks to push a local source file to a named destination, sending its hash with it. RequestId is
 * serialized as actionid.
 */
namespace sydavia.asdu.contract.v1
{
	using MessageHubCommon;
	using Newtonsoft.Json;
	using System;

	// only used by admin software rather than the automated software manager
	public class UserModePushMsgV1 : HubMessageBase
	{ 
		public UserModePushMsgV1()
			: base(contract.Version.Ver1, MessageNames.UserModePushMsg)
		{ }

		[JsonProperty("actionid")]
		public Guid RequestId { get; set; }

		[JsonProperty("sourcepath")]
		public string SourceFilePath { get; set; }

		[JsonProperty("destinationname")]
		public string DestinationName { get; set; }

		[JsonProperty("hash")]
		public string Hash { get; set; }
	}

	/// <summary>
	/// Has no Proceed, so Complete is 2 here but 3 in PullResponseType; the two enums are not
	/// interchangeable.
	/// </summary>
	public enum PushResponseType
	{
		Status,
		Error,
		Complete
	}
}
