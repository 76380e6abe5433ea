/*
 * Adds request and reply on top of the plain client. BeginSendMessageRpc records a pending result
 * under the header's RequestId and then sends the message. When an incoming message carries that
 * RequestId, ProcessMessage removes the entry and completes the result instead of raising
 * MessageReceived. A result also completes without a reply when its optional timer fires, or once
 * it has been pending for at least one minute at the time of the next incoming message. Completion
 * sets the wait handle and runs the callback once, and EndSendMessageRpc waits for completion and
 * hands back the reply as MessageParams, or null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using MessageHubAgent.Interfaces;
using MessageHubCommon;
using Newtonsoft.Json.Linq;

namespace MessageHubAgent.Messaging
{
	internal class SignalRMessageClientRpcAsyncResult : IAsyncResult
	{
		public DateTime CreateTime { get; set; } = DateTime.Now;

		private readonly AsyncCallback _callback;
		private readonly ManualResetEvent _resetEvent = new ManualResetEvent(false);
		private Timer _timer;
		private TimeSpan? _timeout;

		public SignalRMessageClientRpcAsyncResult(Guid requestId, AsyncCallback callback = null, TimeSpan? timeout = null)
		{
			RequestId = requestId;
			_callback = callback;
			_timeout = timeout;
		}

		public Guid RequestId { get; }

		public bool IsCompleted { get; private set; }

		public WaitHandle AsyncWaitHandle => _resetEvent;

		public object AsyncState { get; private set; }

		public bool CompletedSynchronously { get; }

		public Exception Exception { get; private set; }

		private void WatchDogTimer(object state)
		{
			End(null);
		}

		public void Begin(Action run)
		{
			lock (_resetEvent)
			{
				// If the result already completed, the send is skipped entirely.
				if (IsCompleted)
				{
					return;
				}

				run();

				if (!_timeout.HasValue)
				{
					return;
				}

				// A period of -1 ms makes the timer fire only once. The timeout starts counting
				// after run returns, so a 5 s timeout ends 5 s after the send call finishes.
				_timer = new Timer(WatchDogTimer, null, _timeout.Value, Timeout.InfiniteTimeSpan);
			}
		}

		public void End(MessageReceivedEventArgs args)
		{
			lock (_resetEvent)
			{
				if (IsCompleted)
				{
					return;
				}

				try
				{
					if (_timer != null)
					{
						_timer.Dispose();
						_timer = null;
					}

					// A null args, from the timer or the one-minute sweep, leaves AsyncState null,
					// so EndSendMessageRpc returns null for a result that got no reply.
					AsyncState = args != null ? new MessageParams(args) : null;
					IsCompleted = true;
					_resetEvent.Set();
					_callback?.Invoke(this);
				}
				catch (Exception e)
				{
					// An exception thrown by the callback is stored here. IsCompleted and the wait
					// handle are already set, so the result still counts as completed.
					Exception = e;
				}
			}
		}
	}

	internal class SignalRMessageClientRpc : SignalRMessageClient, IMessageClientRpc
	{
		private readonly Dictionary<Guid, SignalRMessageClientRpcAsyncResult> _pendingAsyncResults =
			new Dictionary<Guid, SignalRMessageClientRpcAsyncResult>();

		public SignalRMessageClientRpc(IAgentConfiguration configuration, ILogger logger) : base(configuration, logger)
		{ }

		protected override void ProcessMessage(MessageHeader header, JObject message, JObject context)
		{
			try
			{
				lock (_pendingAsyncResults)
				{
					var args = new MessageReceivedEventArgs(header, message, context);
					// The lookup and removal happen under the same lock the sweep uses, and End
					// ignores repeat calls, so each result completes only once.
					if (_pendingAsyncResults.TryGetValue(args.Header.RequestId, out var result))
					{
						_pendingAsyncResults.Remove(args.Header.RequestId);
						result.End(args);
						return;
					}

					base.ProcessMessage(header, message, context);
				}
			}
			finally
			{
				// The one-minute sweep runs in finally, so it happens after every incoming
				// message, matched or not, and even if handling throws.
				CompleteExpiredPendingResults();
			}
		}

		private void CompleteExpiredPendingResults()
		{
			lock (_pendingAsyncResults)
			{
				var now = DateTime.Now;
				// Expiry is measured from CreateTime. A result created at time t is swept by the
				// first message processed at or after t plus one minute. If no messages arrive,
				// this sweep never runs.
				var expiredAsyncResults = _pendingAsyncResults.Values.Where(v => now - v.CreateTime >= TimeSpan.FromMinutes(1)).ToArray();
				foreach (var result in expiredAsyncResults)
				{
					_pendingAsyncResults.Remove(result.RequestId);
					result.End(null);
				}
			}
		}

		public IAsyncResult BeginSendMessageRpc(HubMessageBase message, object context = null, AsyncCallback callback = null, TimeSpan? timeout = null)
		{
			var components = new SendMessageComponents(message, context);
			return BeginSendMessageRpc(components.Header, components.Message, components.Context, callback, timeout);
		}

		public IAsyncResult BeginSendMessageRpc(MessageHeader header, HubMessageBase message, object context = null, AsyncCallback callback = null, TimeSpan? timeout = null)
		{
			var result = new SignalRMessageClientRpcAsyncResult(header.RequestId, callback, timeout);
			lock (_pendingAsyncResults)
			{
				// Dictionary.Add throws on a duplicate RequestId before anything is sent, so two
				// pending calls cannot share an id.
				_pendingAsyncResults.Add(header.RequestId, result);
			}

			try
			{
				// If SendMessage throws, for example when the client is not connected, the entry
				// is removed and the exception propagates to the caller.
				result.Begin(() => { SendMessage(header, message, context); });
			}
			catch (Exception)
			{
				lock (_pendingAsyncResults)
				{
					_pendingAsyncResults.Remove(result.RequestId);
				}
				throw;
			}

			return result;
		}

		public MessageParams EndSendMessageRpc(IAsyncResult result)
		{
			var rpcResult = result as SignalRMessageClientRpcAsyncResult;
			if (rpcResult == null)
			{
				throw new InvalidOperationException("Result was not created using BeginSendMessageRpc");
			}

			// This waits until the reply, the timeout or the one-minute sweep completes the result,
			// then closes its wait handle.
			rpcResult.AsyncWaitHandle.WaitOne();
			rpcResult.AsyncWaitHandle.Close();

			lock (_pendingAsyncResults)
			{
				// A reply or the sweep has removed the entry already; a timeout leaves it for this.
				_pendingAsyncResults.Remove(rpcResult.RequestId);
			}

			// After a timeout or expiry the value is null.
			return rpcResult.AsyncState as MessageParams;
		}
	}
}
