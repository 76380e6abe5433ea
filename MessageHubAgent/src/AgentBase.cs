/*
 * Base of every hub participant: owns one message client, passes each received message to
 * ProcessMessage and sends a non-null result back to the sender as a reply.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using MessageHubAgent.Annotations;
using MessageHubAgent.Interfaces;
using MessageHubAgent.Messaging;
using MessageHubCommon;

namespace MessageHubAgent
{
	public abstract class AgentBase : IAgent, INotifyPropertyChanged
	{
		private bool _disposed;

		protected AgentBase(IMessageClientFactory clientFactory, IAgentConfiguration configuration, ILogger logger)
		{
			Logger = logger;
			MessageClient = clientFactory.GetMessageClient(configuration, logger);
			MessageClient.MessageReceived += (s, e) => OnMessageReceived(e);
			MessageClient.Connected += (s, e) => OnConnected();
			MessageClient.ReConnected += (s, e) => OnReconnected();
			MessageClient.Disconnected += (s, e) => OnDisconnected();
			MessageClient.Shutdown += (s, e) => OnShutdown();
		}

		protected IMessageClient MessageClient { get; }

		protected ILogger Logger { get; }

		public abstract string Name { get; }

		public virtual string DisplayName => Name;

		public AgentStatus Status => MessageClient.Status;

		public void SendMessage(HubMessageBase message)
		{
			MessageClient.SendMessage(message, null);
		}

		public void SendMessage(MessageHeader header, HubMessageBase message, object context)
		{
			MessageClient.SendMessage(header, message, context);
		}

		protected void ConnectAsync()
		{
			MessageClient.Name ??= Name;
			MessageClient.Start();
		}

		protected abstract HubMessageBase ProcessMessage(MessageParams messageParams);

		private void OnMessageReceived(MessageReceivedEventArgs args)
		{
			try
			{
				var messageParams = new MessageParams(args);
				var reply = ProcessMessage(messageParams);
				if (reply != null)
				{
					SendMessage(messageParams.Header.CreateResponseHeader(), reply, messageParams.Context);
				}
			}
			catch (Exception e)
			{
				Logger.Error(e.ToString());
			}
		}

		protected virtual void OnConnected() => Logger.Info(Name + " connected");

		protected virtual void OnReconnected() => Logger.Info(Name + " reconnected");

		protected virtual void OnDisconnected() => Logger.Info(Name + " disconnected");

		protected virtual void OnShutdown() => Logger.Info(Name + " shut down");

		public event PropertyChangedEventHandler PropertyChanged;

		[NotifyPropertyChangedInvocator]
		protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (_disposed || !disposing) return;
			_disposed = true;
			MessageClient.Dispose();
		}
	}
}
