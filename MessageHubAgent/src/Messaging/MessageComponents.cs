/*
 * Bundles a hub endpoint name and its argument array with the header, message and context of one
 * outgoing call. Subclasses pick the endpoint and decide which parts go into Args.
 */
using MessageHubCommon;

namespace MessageHubAgent.Messaging
{
	public abstract class MessageComponents
	{
		public abstract string MessageEndpoint { get; }
		public abstract object[] Args { get; }

		public MessageHeader Header { get; }
		public HubMessageBase Message { get; }
		public object Context { get; }

		protected MessageComponents(MessageHeader header, HubMessageBase message, object context)
		{
			Header = header;
			Message = message;
			Context = context;
		}
	}
}
