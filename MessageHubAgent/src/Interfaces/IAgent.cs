/*
 * The contract for a named, disposable agent that reports its current status.
 */
using System;

namespace MessageHubAgent.Interfaces
{
	public interface IAgent : IDisposable
	{
		string Name { get; }
		string DisplayName { get; }

		AgentStatus Status { get; }

	}
}
