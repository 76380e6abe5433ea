namespace sydavia.asdu.contract.v1
{
	using MessageHubCommon;
	using Newtonsoft.Json;
	using System;

	// only used by admin software rather than the automated software manager
	public class UserModePullProceedMsgV1 : HubMessageBase
	{ 
		/// <summary>
		/// Answers a pull reply of type Proceed; Proceed false declines it.
		/// </summary>
		public UserModePullProceedMsgV1()
			: base(contract.Version.Ver1, MessageNames.UserModePullProceedMsg)
		{ }

		[JsonProperty("actionid")]
		public Guid RequestId { get; set; }
		
		[JsonProperty("proceed")]
		public bool Proceed { get; set; }
	}
}
