/*
 * The clients that registered with the hub, by connection id; shared by every hub instance.
 */
using System.Collections.Concurrent;
using MessageHubCommon.Models;

namespace MessageHub.Models
{
	public class DiscoveryServiceRegistry : IServiceRegistry<ServiceDiscoveryInfo>
	{
		private readonly ConcurrentDictionary<string, ServiceDiscoveryInfo> _entries = new ConcurrentDictionary<string, ServiceDiscoveryInfo>();

		public void Add(string connectionId, ServiceDiscoveryInfo info) => _entries[connectionId] = info;

		public void Remove(string connectionId) => _entries.TryRemove(connectionId, out _);
	}
}
