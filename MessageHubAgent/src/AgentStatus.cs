/*
 * Connection states. Within AgentStatus, Shutdown is final for a client once set.
 */
namespace MessageHubAgent
{
	public enum AgentConnectionStatus
	{
		Connected,
		Disconnected,
		Reconnected
	}

	public enum AgentStatus
	{
		Unknown,
		Disconnected,
		Connected,
		Shutdown
	}
}
