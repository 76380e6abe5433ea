namespace sydavia.asdu.contract.v1
{
	using MessageHubCommon;
	using sydavia.cloud.common.Enum;
	using Newtonsoft.Json;
	using System;

	// only used by admin software rather than the automated software manager
	public class UserModePushMsgResponseV1 : HubMessageBase
	{ 
		/// <summary>
		/// Reply stream for a push; unlike pulls it has no Proceed step or hash.
		/// </summary>
		public UserModePushMsgResponseV1() 
			: base(contract.Version.Ver1, MessageNames.UserModePushMsgResponse)
		{ }        

		[JsonProperty("requestId")]
		public Guid RequestId { get; set; }

		[JsonProperty("response")]
		public PushResponseType Response { get; set; }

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
	}
}
