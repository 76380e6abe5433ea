/*
 * Reply to a user-mode pull, matched to it by RequestId. That field is serialized under the key
 * requestId, while the pull, cancel and proceed messages send theirs as actionid, so both keys
 * must be read when pairing them.
 */
namespace sydavia.asdu.contract.v1
{
	using MessageHubCommon;
	using sydavia.cloud.common.Enum;
	using Newtonsoft.Json;
	using System;

	// only used by admin software rather than the automated software manager
	public class UserModePullMsgResponseV1 : HubMessageBase
	{ 
		public UserModePullMsgResponseV1() 
			: base(contract.Version.Ver1, MessageNames.UserModePullMsgResponse)
		{ }        

		[JsonProperty("requestId")]
		public Guid RequestId { get; set; }

		[JsonProperty("response")]
		public PullResponseType Response { get; set; }

		// only Sent when in Status mode, with RequestType.Status
		[JsonProperty("percent")]
		public int Percent { get; set; }

		[JsonProperty("statusMessage")]
		public string StatusMessage { get; set; }

		[JsonProperty("error1")]
		public string Error1 { get; set; }

		[JsonProperty("error2")]
		public string Error2 { get; set; }


		[JsonProperty("completeResult")]
		public RepositoryOperationResult CompleteResult { get; set; }

		[JsonProperty("hash")]
		public string Hash { get; set; }
	}

	/// <summary>
	/// Newtonsoft writes enums as numbers unless a converter is set, so reordering these members
	/// changes the values 0 to 3 that the other side reads.
	/// </summary>
	public enum PullResponseType
	{
		Status,
		Error,
		Proceed,
		Complete
	}
}
