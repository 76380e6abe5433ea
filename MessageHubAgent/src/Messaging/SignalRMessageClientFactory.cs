/*
 * Builds the SignalR-based clients for a given configuration and logger. Each call returns a new
 * client, so two calls never share a connection or event handlers.
 */
using MessageHubAgent.Interfaces;

namespace MessageHubAgent.Messaging
{
	public class SignalRMessageClientFactory : IMessageClientFactory
	{
		public IMessageClient GetMessageClient(IAgentConfiguration configuration, MessageHubCommon.ILogger logger)
		{
			return new SignalRMessageClient(configuration, logger);
		}

		public IMessageClientRpc GetMessageClientRpc(IAgentConfiguration configuration, MessageHubCommon.ILogger logger)
		{
			return new SignalRMessageClientRpc(configuration, logger);
		}
	}
}
