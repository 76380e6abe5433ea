namespace sydavia.asdu.contract.v1
{
	using MessageHubCommon;
	using Newtonsoft.Json;
	using System;

	// only used by admin software rather than the automated software manager
	public class UserModePullCancelMsgV1 : HubMessageBase
	{ 
		/// <summary>
		/// Stops a pull started with the same RequestId.
		/// </summary>
		public UserModePullCancelMsgV1() 
			: base(contract.Version.Ver1, MessageNames.UserModePullCancelMsg)
		{ }        

		/// <summary>
		/// JSON key is "actionid" although the property is RequestId; the response uses
		/// "requestId".
		/// </summary>
		[JsonProperty("actionid")]
		public Guid RequestId { get; set; }		 
	}
}
