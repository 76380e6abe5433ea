using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using MessageHubAgent;
using MessageHubAgent.Messaging;
using MessageHubCommon;
using MessageHubCommon.Settings;
using sydavia.tests;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MessageHub.Tests
{
	/// <summary>
	/// An agent that answers "ping" with "pingresponse" and keeps every other message it gets.
	/// </summary>
	public class PingAgent : MessageAgentBase
	{
		private readonly bool _answersPing;

		public PingAgent(string name, bool answersPing = true) : base(new SignalRMessageClientFactory(), new AgentConfiguration(name), new Logger(name))
		{
			Name = name;
			_answersPing = answersPing;
			ConnectAsync();
			ProgramProcess.WaitFor(() => Status == AgentStatus.Connected, TimeSpan.FromSeconds(30));
		}

		public override string Name { get; }

		public BlockingCollection<MessageParams> Inbox { get; } = new BlockingCollection<MessageParams>();

		protected override Dictionary<string, Func<MessageParams, HubMessageBase>> Messages =>
			_answersPing
				? new Dictionary<string, Func<MessageParams, HubMessageBase>> { ["ping"] = p => new HubMessageResponseBase(1, "pingresponse") }
				: null;

		protected override void ReceivedMessage(MessageParams msg) => Inbox.Add(msg);
	}

	public class HubTests : IDisposable
	{
		private readonly string _savedConfig;

		public HubTests()
		{
			// Every test starts from the default settings: port 8080, auto-assign on.
			_savedConfig = File.Exists(ServerConfiguration.ConfigFile) ? File.ReadAllText(ServerConfiguration.ConfigFile) : null;
			File.Delete(ServerConfiguration.ConfigFile);
		}

		public void Dispose()
		{
			File.Delete(ServerConfiguration.ConfigFile);
			if (_savedConfig != null) File.WriteAllText(ServerConfiguration.ConfigFile, _savedConfig);
		}

		private static IMessageClientRpc ConnectRpc()
		{
			var client = new SignalRMessageClientFactory().GetMessageClientRpc(new AgentConfiguration("rpc"), new Logger("rpc"));
			client.Start();
			ProgramProcess.WaitFor(() => client.Status == AgentStatus.Connected, TimeSpan.FromSeconds(30));
			return client;
		}

		[Fact]
		public void Agents_HandlerReplyGoesToTheSenderOnly_OtherMessagesAreBroadcast()
		{
			using (ProgramProcess.StartHub())
			using (var requester = new PingAgent("requester", false))
			using (var service = new PingAgent("service"))
			using (var bystander = new PingAgent("bystander", false))
			{
				requester.SendMessage(new HubMessageBase(1, "ping"));

				// The service's handler answered; the reply reached the requester only, and the
				// request itself went to everyone but its sender.
				Assert.True(requester.Inbox.TryTake(out var reply, 10000));
				Assert.Equal("pingresponse", reply.MsgBase.Message);
				Assert.Equal("ping", bystander.Inbox.Take().MsgBase.Message);
				Assert.False(bystander.Inbox.TryTake(out _, 1000));

				service.SendMessage(new HubMessageBase(1, "notice"));
				Assert.Equal("notice", requester.Inbox.Take().MsgBase.Message);
				Assert.Equal("notice", bystander.Inbox.Take().MsgBase.Message);
				Assert.False(service.Inbox.TryTake(out _, 1000));
			}
		}

		[Fact]
		public void Rpc_GetsTheReplyWithItsRequestId_OrNullAfterTimeout()
		{
			using (ProgramProcess.StartHub())
			using (new PingAgent("service"))
			{
				var client = ConnectRpc();
				var header = new MessageHeader();
				// End, called at once, waits for the reply.
				var reply = client.EndSendMessageRpc(client.BeginSendMessageRpc(header, new HubMessageBase(1, "ping")));
				Assert.Equal(header.RequestId, reply.Header.RequestId);
				Assert.Equal("pingresponse", reply.MsgBase.Message);

				var unanswered = client.BeginSendMessageRpc(new HubMessageBase(1, "nobodyanswers"), timeout: TimeSpan.FromSeconds(1));
				Assert.True(unanswered.AsyncWaitHandle.WaitOne(10000));
				Assert.Null(client.EndSendMessageRpc(unanswered));
				client.Stop();
			}
		}

		[Fact]
		public void Client_RestartedFromManyThreadsAtOnce_EndsWithOneConnection()
		{
			using (ProgramProcess.StartHub())
			using (var sender = new PingAgent("sender", false))
			{
				var client = new SignalRMessageClientFactory().GetMessageClient(new AgentConfiguration("restarted"), new Logger("restarted"));
				var received = new BlockingCollection<string>();
				client.MessageReceived += (s, e) => received.Add(e.Message["message"]?.ToString());
				client.Start();
				ProgramProcess.WaitFor(() => client.Status == AgentStatus.Connected, TimeSpan.FromSeconds(30));

				for (var round = 0; round < 5; round++)
				{
					System.Threading.Tasks.Parallel.For(0, 64, i => client.Restart());
					System.Threading.Thread.Sleep(3000);
					ProgramProcess.WaitFor(() => client.Status == AgentStatus.Connected, TimeSpan.FromSeconds(30));

					// One connection left, so the notice arrives once.
					sender.SendMessage(new HubMessageBase(1, "notice"));
					Assert.Equal("notice", received.Take());
					Assert.False(received.TryTake(out _, 2000));
				}
				client.Stop();
			}
		}

		[Fact]
		public void Hub_WhenPortTaken_StartsOnNextPortAndKeepsIt()
		{
			var blocker = new TcpListener(IPAddress.Loopback, 8080);
			blocker.Start();
			try
			{
				using (ProgramProcess.StartHub())
				{
					Assert.Equal("http://localhost:8081/", new ServerConfiguration().StartUri);
					Assert.False(new ServerConfiguration().AutoAssignPortOnError);
				}
			}
			finally
			{
				blocker.Stop();
			}

			// 8080 is free now, yet the next start binds the saved port.
			using (ProgramProcess.StartHub())
			{
				Assert.True(ProgramProcess.Answers("http://localhost:8081/"));
				Assert.False(ProgramProcess.Answers("http://localhost:8080/"));
			}
		}

		[Fact]
		public void Client_SendingWhileHubIsDown_Throws_ThenConnectsOnceHubIsUp()
		{
			var client = new SignalRMessageClientFactory().GetMessageClient(new AgentConfiguration("early"), new Logger("early"));
			client.Start();
			var error = Assert.Throws<InvalidOperationException>(() => client.SendMessage(new HubMessageBase(1, "ping"), null));
			Assert.StartsWith("Connectivity to Hub not established", error.Message);

			using (ProgramProcess.StartHub())
			{
				// An attempt that began while the hub was starting may take the client's 30 s
				// timeout before the retry connects.
				ProgramProcess.WaitFor(() => client.Status == AgentStatus.Connected, TimeSpan.FromSeconds(90));
				client.SendMessage(new HubMessageBase(1, "ping"), null);
				client.Stop();
			}
		}
	}
}
