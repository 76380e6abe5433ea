/*
 * The hub every part talks through. A message is stamped with its sender's connection id; a reply
 * (a header with a target) goes to that connection only, anything else to every other client.
 */
using System;
using System.Threading.Tasks;
using MessageHubCommon;
using MessageHubCommon.Models;
using Microsoft.AspNet.SignalR;
using Newtonsoft.Json.Linq;

namespace MessageHub.Hubs
{
	public class MessageHub : Hub
	{
		private static readonly ILogger Log = new Logger(typeof(MessageHub));
		private readonly IServiceRegistry<ServiceDiscoveryInfo> _registry;

		/// <summary>
		/// Called when the hub's settings change; the host restarts with the new ones.
		/// </summary>
		public static Action OnConfigChanged { get; set; }

		public MessageHub(IServiceRegistry<ServiceDiscoveryInfo> registry)
		{
			_registry = registry;
		}

		public void Send(MessageHeader header, JObject message, JObject context)
		{
			try
			{
				header ??= new MessageHeader();
				header.SenderId = Context.ConnectionId;
				var clients = header.TargetId != null ? Clients.Client(header.TargetId) : Clients.Others;
				clients.ProcessMessage(header, message, context);
			}
			catch (Exception e)
			{
				Log.Error(e.ToString());
			}
		}

		public void Register(ServiceDiscoveryInfo info)
		{
			if (info == null) return;
			info.ConnectionId = Context.ConnectionId;
			info.RegisteredAt = DateTime.UtcNow;
			_registry.Add(Context.ConnectionId, info);
		}

		public override Task OnDisconnected(bool stopCalled)
		{
			_registry.Remove(Context.ConnectionId);
			return base.OnDisconnected(stopCalled);
		}
	}
}
