/*
 * Abstracts client creation, so callers get a plain client or a request and reply client without
 * depending on the SignalR types.
 */
using MessageHubAgent.Interfaces;
using ILogger = MessageHubCommon.ILogger;

namespace MessageHubAgent.Messaging
{
	public interface IMessageClientFactory
	{
		IMessageClient GetMessageClient(IAgentConfiguration agentConfiguration, ILogger logger);
		IMessageClientRpc GetMessageClientRpc(IAgentConfiguration agentConfiguration,ILogger logger);
	}
}
