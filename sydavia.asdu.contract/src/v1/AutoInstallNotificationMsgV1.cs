namespace sydavia.asdu.contract.v1
{
	using MessageHubCommon;
	using Newtonsoft.Json;

	/// <summary>
	/// Asks the client side to show an automatic installation prompt; the answer comes as
	/// AutoInstallNotificationResponseMsgV1.
	/// </summary>
	public class AutoInstallNotificationMsgV1 : HubMessageBase
	{
		 public AutoInstallNotificationMsgV1()
			: base(Version.Ver1, MessageNames.AutoInstallationNotification)
		{ }

		  [JsonProperty("notificationmessage")]
		public string NotificationMessage { get; set; }

		[JsonProperty("notificationtitle")]
		public string Title { get; set; }

		 /// <summary>
		 /// Sent back unchanged in AutoInstallNotificationResponseMsgV1 so the reply can be matched
		 /// to this notification.
		 /// </summary>
		 [JsonProperty("chainedjobid")]
        public string ChainedJobId { get; set; } // Used on reboot of a system, will return same id for chained job id so can be checked in a consistant order
	}
}
