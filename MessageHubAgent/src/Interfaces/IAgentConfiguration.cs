/*
 * Configuration for the hub address. It raises change notifications, which clients use to
 * reconnect.
 */
using System.ComponentModel;

namespace MessageHubAgent.Interfaces
{
	public interface IAgentConfiguration : INotifyPropertyChanged
	{
		string HubUri { get; set; }

	}
}
