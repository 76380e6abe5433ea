namespace sydavia.asdu.contract.v1
{
	using MessageHubCommon;
	using Newtonsoft.Json;

	/// <summary>
	/// Reply to AutoInstallNotificationMsgV1; its message name is the request name plus the
	/// response suffix.
	/// </summary>
	public class AutoInstallNotificationResponseMsgV1 : HubMessageBase
	{
		 public AutoInstallNotificationResponseMsgV1()
			: base(Version.Ver1, MessageNames.AutoInstallationNotificationResponse)
		{ }

		[JsonProperty("action")]
        public string Action { get; set; } // delay, install now etc.. see SoftwareTaskService in software manager.

		/// <summary>
		/// Must echo the ChainedJobId of the notification being answered.
		/// </summary>
		[JsonProperty("chainedjobid")]
        public string ChainedJobId { get; set; } // Used on reboot of a system, will return same id for chained job id so can be checked in a consistant order
	}
}
