/*
 * Keeps one SignalR connection to the hub's MessageHub proxy. Incoming ProcessMessage calls are
 * raised as MessageReceived events, and Send or Register invocations go out only while connected.
 * Start runs ConnectAsyncTask in the background. When the connection closes, HubUri changes or
 * Restart is called, OnDisconnected drops the connection, raises Disconnected and retries after
 * one second until a connect succeeds. Stop or Dispose sets Status to Shutdown, which is final:
 * the setter refuses later changes, connecting and reconnecting stop, and sends while disconnected
 * return quietly instead of throwing.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using MessageHubAgent.Annotations;
using MessageHubAgent.Interfaces;
using MessageHubCommon;
using Microsoft.AspNet.SignalR.Client;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace MessageHubAgent.Messaging
{
	public interface IMessageClient : IDisposable, INotifyPropertyChanged
	{
		event EventHandler<MessageReceivedEventArgs> MessageReceived;
		event EventHandler Connected;
		event EventHandler Disconnected;

		event EventHandler Shutdown;

		event EventHandler ReConnected;

		AgentStatus Status { get; }

		string Name { get; set; }

		void SendMessage(HubMessageBase message, object context);
		void SendMessage(MessageHeader header, HubMessageBase message, object context);
		void SendRegistrationMessage(HubMessageBase message);

		void Start();

		void Stop();

		void Restart();
	}

	public interface IMessageClientRpc : IMessageClient
	{
		IAsyncResult BeginSendMessageRpc(HubMessageBase message, object context = null, AsyncCallback callback = null, TimeSpan? timeout = null);
		IAsyncResult BeginSendMessageRpc(MessageHeader header, HubMessageBase message, object context = null, AsyncCallback callback = null, TimeSpan? timeout = null);
		MessageParams EndSendMessageRpc(IAsyncResult result);
	}

	public class SignalRMessageClient : IMessageClient
	{
		private volatile IHubProxy _hubProxy;
		private volatile HubConnection _connection;
		// Guards taking and clearing _connection, which connect attempts, drops and Stop do on pool threads.
		private readonly object _connectionLock = new object();

		private readonly ILogger _logger;
		private readonly IAgentConfiguration _configuration;

		public event EventHandler<MessageReceivedEventArgs> MessageReceived;
		public event EventHandler Connected;
		public event EventHandler Disconnected;
		public event EventHandler Shutdown;
		public event EventHandler ReConnected;

		private AgentStatus _status;

		public AgentStatus Status
		{
			get { return _status; }
			set
			{
				// Shutdown is terminal. Once it is set, later writes are ignored and
				// PropertyChanged is not raised.
				if (_status != AgentStatus.Shutdown)
				{
					_status = value;
					OnPropertyChanged();
				}
			}
		}

		public string Name { get; set; }

		public SignalRMessageClient(IAgentConfiguration configuration, ILogger logger)
		{
			_configuration = configuration;
			_logger = logger;

			// A HubUri change triggers a reconnect, so the next connection uses the new address.
			_configuration.PropertyChanged += ConfigurationChanged;
		}

		~SignalRMessageClient()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool isDisposing)
		{
			// The finalizer path does nothing, so the connection is stopped and disposed only from
			// Dispose, Stop or Dispose(true).
			if (!isDisposing)
				return;
			_configuration.PropertyChanged -= ConfigurationChanged;
			Disconnect();
		}

		void ConfigurationChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(IAgentConfiguration.HubUri))
			{
				// This runs on the thread pool, so whoever sets HubUri is not blocked while the
				// old connection is torn down.
				Task.Run(() =>
				{
					OnDisconnected();
				});
			}
		}

		protected virtual void ProcessMessage(MessageHeader header, JObject message, JObject context)
		{
			MessageReceived?.Invoke(this, new MessageReceivedEventArgs(header, message, context));
		}

		public void SendMessage(HubMessageBase message, object context)
		{
			var header = new MessageHeader
			{
				SenderId = _connection?.ConnectionId
			};
			SendMessage(header, message, context);
		}

		public void SendRegistrationMessage(HubMessageBase message)
		{
			if (_connection?.State == ConnectionState.Connected)
			{
				// The returned task is not awaited, so this method returns as soon as the call has
				// started.
				_hubProxy.Invoke("Register", message);
			}
			else
			{
				// After shutdown, sends are dropped silently. Before shutdown, a send without a
				// connection is logged and throws.
				if (Status == AgentStatus.Shutdown)
				{
					return;
				}

				var msg =
					"Connectivity to Hub not established.Please use OnConnected, OnReconnected Events to start message transmissions.";
				_logger.Error(msg);
				throw new InvalidOperationException(msg);
			}
		}

		public void SendMessage(MessageHeader header, HubMessageBase message, object context)
		{
			if (_connection?.State == ConnectionState.Connected)
			{
				_hubProxy.Invoke("Send", header, message, context);
			}
			else
			{
				if (Status == AgentStatus.Shutdown)
				{
					return;
				}

				var msg =
					"Connectivity to Hub not established.Please use OnConnected, OnReconnected Events to start message transmissions.";
				_logger.Error(msg);
				throw new InvalidOperationException(msg);
			}
		}

		public void ConnectAsync()
		{
			Task.Run(() => ConnectAsyncTask());
		}

		public async void ConnectAsyncTask()
		{
			// A non-null connection means an attempt is in progress or the client is connected, so
			// overlapping retries never build a second connection. Shutdown stops all attempts.
			if (_connection != null || Status == AgentStatus.Shutdown)
			{
				return;
			}

			try
			{
				_logger.Info(Name + " Attempting connection to " + _configuration.HubUri);
				HubConnection connection;
				// The check is repeated under the lock, so of two overlapping retries only one
				// builds a connection; this attempt then works on its own, even if a drop clears the field.
				lock (_connectionLock)
				{
					if (_connection != null)
						return;
					connection = _connection = new HubConnection(_configuration.HubUri);
				}
				// These handlers are attached before Start. Disconnect and OnDisconnected detach
				// them before disposing, so a connection that has been thrown away cannot start
				// another retry.
				connection.Closed += OnDisconnected;
				connection.Reconnected += OnReconnected;
				_hubProxy = connection.CreateHubProxy("MessageHub");
				// Null values are omitted, property names become camelCase, dates use ISO format
				// and JSON is written without indentation.
				_hubProxy.JsonSerializer.NullValueHandling = NullValueHandling.Ignore;
				_hubProxy.JsonSerializer.ContractResolver = new CamelCasePropertyNamesContractResolver();
				_hubProxy.JsonSerializer.DateFormatHandling = DateFormatHandling.IsoDateFormat;
				_hubProxy.JsonSerializer.Formatting = Formatting.None;

				// The ProcessMessage handler is registered before Start so that messages arriving
				// right after connecting are delivered.
				_hubProxy.On<MessageHeader, JObject, JObject>("ProcessMessage", ProcessMessage);

				await connection.Start();
				OnConnectedInternal();
			}
			catch (Exception e)
			{
				// A failed connect is logged at Debug level and retried like a dropped connection.
				_logger.Debug(e.ToString());
				OnDisconnected();
			}

			// Connected is raised after the status change, so handlers already see Status as
			// Connected.
			if (Status == AgentStatus.Connected)
			{
				OnConnected();
			}
		}

		private void OnReconnected()
		{
			ReConnected?.Invoke(this, EventArgs.Empty);
		}

		private void Disconnect()
		{
			_logger.Info(Name + " Disconnecting from " + _configuration.HubUri);

			// Shutdown is set before anything else, so an OnDisconnected running at the same time
			// returns early instead of reconnecting.
			Status = AgentStatus.Shutdown;

			HubConnection connection;
			lock (_connectionLock)
			{
				connection = _connection;
				_connection = null;
			}

			if (connection == null)
			{
				return;
			}

			// Shutdown is raised only if a connection existed. Stopping a client that never
			// connected still sets the status but raises no event.
			OnShutdown();

			// The handlers are detached before Stop, so the Closed event caused by this stop does
			// not start a reconnect.
			connection.Closed -= OnDisconnected;
			connection.Reconnected -= OnReconnected;
			if (connection.State == ConnectionState.Connected)
			{
				connection.Stop();
			}

			connection.Dispose();
		}

		private void OnConnectedInternal()
		{
			_logger.Info(Name + " Connected to " + _configuration.HubUri);
			Status = AgentStatus.Connected;
		}

		protected virtual void OnConnected()
		{
			Connected?.Invoke(this, EventArgs.Empty);
		}

		protected virtual void OnShutdown()
		{
			Shutdown?.Invoke(this, EventArgs.Empty);
		}

		private void OnDisconnected()
		{
			//Once disconnect has been called by client, no auto reconnection should happen.
			if (Status == AgentStatus.Shutdown)
			{
				return;
			}

			// Clearing the field lets the null check in ConnectAsyncTask build a fresh connection
			// on the next attempt. It is taken under the lock, so of two drops at once only one
			// disposes it.
			HubConnection connection;
			lock (_connectionLock)
			{
				connection = _connection;
				_connection = null;
			}

			if (connection != null)
			{
				connection.Closed -= OnDisconnected;
				connection.Reconnected -= OnReconnected;

				connection.Dispose();
			}

			// Disconnected is raised once per drop. Calls made while Status is already
			// Disconnected skip the event.
			if (Status != AgentStatus.Disconnected)
			{
				Status = AgentStatus.Disconnected;
				_logger.Info(Name + " Disconnected from " + _configuration.HubUri);
				Disconnected?.Invoke(this, EventArgs.Empty);
			}

			// The next attempt waits 1000 ms. Retrying stops once a connection exists or the
			// status is Shutdown.
			Task.Run(async () =>
			{
				await Task.Delay(1000);
				ConnectAsyncTask();
			});
		}

		public void Start()
		{
			ConnectAsync();
		}

		public void Stop()
		{
			// Stop goes through Dispose(true) and sets Shutdown, so this client cannot be started
			// again.
			Dispose(true);
		}

		public void Restart()
		{
			// Restart forces a drop and a reconnect one second later, and does nothing after Stop.
			Task.Run(() =>
			{
				OnDisconnected();
			});
		}

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// CallerMemberName supplies "Status" when this is called from the Status setter.
		/// </summary>
		[NotifyPropertyChangedInvocator]
		protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
