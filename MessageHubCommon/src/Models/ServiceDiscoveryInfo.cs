/*
 * What a client tells the hub about itself when it registers, and the registry the hub keeps of
 * them, keyed by connection id.
 */
using System;
using Newtonsoft.Json;

namespace MessageHubCommon.Models
{
	public class ServiceDiscoveryInfo : HubMessageBase
	{
		public ServiceDiscoveryInfo() : base(1, "register")
		{
		}

		[JsonProperty("name")]
		public string Name { get; set; }

		[JsonProperty("displayname")]
		public string DisplayName { get; set; }

		[JsonProperty("connectionid")]
		public string ConnectionId { get; set; }

		[JsonProperty("registeredat")]
		public DateTime RegisteredAt { get; set; }
	}

	public interface IServiceRegistry<T>
	{
		void Add(string connectionId, T info);
		void Remove(string connectionId);
	}
}
