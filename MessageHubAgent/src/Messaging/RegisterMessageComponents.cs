/*
 * Describes a registration call: the Register endpoint, with the message as its only argument and
 * no header or context.
 */
using MessageHubCommon;

namespace MessageHubAgent.Messaging
{
	public class RegisterMessageComponents : MessageComponents
	{
		public override string MessageEndpoint => "Register";

		public override object[] Args => new object[] { Message };

		public RegisterMessageComponents(HubMessageBase message) : base(null, message, null)
		{ }
	}
}
