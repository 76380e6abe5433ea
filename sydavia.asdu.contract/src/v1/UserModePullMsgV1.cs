namespace sydavia.asdu.contract.v1
{
	using MessageHubCommon;
	using Newtonsoft.Json;
	using System;

	// only used by admin software rather than the automated software manager
	public class UserModePullMsgV1 : HubMessageBase
	{ 
		/// <summary>
		/// Asks to copy SourceName to DestinationFilePath, tracked by RequestId.
		/// </summary>
		public UserModePullMsgV1()
			: base(contract.Version.Ver1, MessageNames.UserModePullMsg)
		{ }

		[JsonProperty("actionid")]
		public Guid RequestId { get; set; }

		[JsonProperty("source")]
		public string SourceName { get; set; }

		[JsonProperty("dest")]
		public string DestinationFilePath { get; set; }
	}
}
