using System;
using System.Collections.Concurrent;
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

		private static (IMessageClient client, BlockingCollection<MessageReceivedEventArgs> received) Connect(string name)
		{
			var client = new SignalRMessageClientFactory().GetMessageClient(new AgentConfiguration(name), new Logger(name));
			client.Name = name;
			var received = new BlockingCollection<MessageReceivedEventArgs>();
			client.MessageReceived += (s, e) => received.Add(e);
			client.Start();
			ProgramProcess.WaitFor(() => client.Status == AgentStatus.Connected, TimeSpan.FromSeconds(30));
			return (client, received);
		}

		[Fact]
		public void Hub_BroadcastsToOthersAndRoutesRepliesToTheRequester()
		{
			using (ProgramProcess.StartHub())
			{
				var (requester, requesterInbox) = Connect("requester");
				var (service, serviceInbox) = Connect("service");
				var (bystander, bystanderInbox) = Connect("bystander");

				requester.SendMessage(new HubMessageBase(1, "ping"), null);

				Assert.True(serviceInbox.TryTake(out var request, 10000));
				Assert.Equal("ping", request.Message["message"].ToString());
				Assert.True(bystanderInbox.TryTake(out _, 10000));
				Assert.False(requesterInbox.TryTake(out _, 1000));

				service.SendMessage(request.Header.CreateResponseHeader(), new HubMessageBase(1, "pingresponse"), null);

				Assert.True(requesterInbox.TryTake(out var reply, 10000));
				Assert.Equal(request.Header.RequestId, reply.Header.RequestId);
				Assert.False(bystanderInbox.TryTake(out _, 1000));

				foreach (var client in new[] { requester, service, bystander }) client.Stop();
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
	}
}
