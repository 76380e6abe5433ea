/*
 * Notification about one component version, carrying a type, a title, message text and the next
 * task. The component id and version come from ComponentVersionMessage with camel-case keys.
 */
namespace sydavia.asdu.contract.v1
{
	using sydavia.asdu.common.Enums;
	using Newtonsoft.Json;

	public class NotificationMsgV1 : ComponentVersionMessage
	{
		public NotificationMsgV1() : base(Version.Ver1, MessageNames.NotificationMessage)
		{
		}

		[JsonProperty("notificationtype")] public SoftwareNotificationType NotificationType { get; set; }

		[JsonProperty("notificationmessage")] public string NotificationMessage { get; set; }

		[JsonProperty("notificationtitle")] public string Title { get; set; }

		[JsonProperty("nexttask")] public SoftwareTaskTypes NextTask { get; set; }
	}
}
