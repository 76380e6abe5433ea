using MessageHubCommon;

namespace MessageHubAgent.Messaging
{
	public class SendMessageComponents : MessageComponents
	{
		public override string MessageEndpoint => "Send";

		public override object[] Args => new object[] { Header, Message, Context };

		public SendMessageComponents(MessageHeader header, HubMessageBase message, object context) : base(header, message, context)
		{ }

		public SendMessageComponents(HubMessageBase message, object context) : this(new MessageHeader(), message, context)
		{ }
	}
}
