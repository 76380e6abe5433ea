/*
 * The event manager's jobs through the real hub, the historian server agent and its client agents:
 * the service exe started under Mono, and the agent run in process on a temporary database for the
 * add, list, filter, page and remove rules.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MessageHubAgent;
using MessageHubAgent.Messaging;
using sydavia.asdu.common;
using sydavia.historian;
using sydavia.historian.contract;
using sydavia.historian.contract.Messaging.v1;
using sydavia.historianclient;
using sydavia.tests;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EventManager.Tests
{
	/// <summary>
	/// A HistorianSubscriber that keeps each batch of events with the name of the message it came in.
	/// </summary>
	public class Subscriber : HistorianSubscriber
	{
		[ThreadStatic] private static string _message;

		public BlockingCollection<KeyValuePair<string, List<HistorianEventV1>>> Batches { get; } =
			new BlockingCollection<KeyValuePair<string, List<HistorianEventV1>>>();

		/// <summary>
		/// The page the subscriber asks for by itself on connecting.
		/// </summary>
		public List<HistorianEventV1> ConnectPage { get; }

		public Subscriber() : base("EventManager.Tests", new SignalRMessageClientFactory())
		{
			OnEventsReceived += (s, e) => Batches.Add(new KeyValuePair<string, List<HistorianEventV1>>(_message, e.Events.ToList()));
			Start();
			ConnectPage = Next(MessageNames.GetEventsResponse, b => true);
		}

		protected override void ReceivedMessage(MessageParams msg)
		{
			_message = msg.MsgBase?.Message;
			base.ReceivedMessage(msg);
			if (_message == MessageNames.RemoveEventsResponse)
				Batches.Add(new KeyValuePair<string, List<HistorianEventV1>>(_message, null));
		}

		public List<HistorianEventV1> Next(string message, Func<List<HistorianEventV1>, bool> match)
		{
			while (Batches.TryTake(out var batch, TimeSpan.FromSeconds(30)))
				if (batch.Key == message && match(batch.Value))
					return batch.Value;
			throw new TimeoutException("no " + message);
		}

		public List<HistorianEventV1> Page(Action request)
		{
			request();
			return Next(MessageNames.GetEventsResponse, b => true);
		}

		public List<HistorianEventV1> Page(string component, string version = null, string category = null,
			EventSeverity severity = EventSeverity.Debug, DateTime? start = null, DateTime? end = null)
		{
			return Page(() => RequestEvents(component, version, category, severity, start, end));
		}
	}

	public static class Events
	{
		public static HistorianPublisher Publisher()
		{
			var publisher = new HistorianPublisher(new SignalRMessageClientFactory(), "EventManager.Tests");
			publisher.Start();
			ProgramProcess.WaitFor(() => publisher.Status == AgentStatus.Connected, TimeSpan.FromSeconds(30));
			return publisher;
		}

		/// <summary>
		/// Publishes one event per entry under the software name source, waits until the subscriber
		/// has been told of every one, and returns them as stored, in the order given.
		/// </summary>
		public static List<HistorianEventV1> Add(Subscriber subscriber, string source,
			params (Guid component, string version, DateTime date, EventSeverity severity, string category)[] events)
		{
			using (var publisher = Publisher())
			{
				for (var i = 0; i < events.Length; i++)
					publisher.AddEvent(events[i].component, source, "machine", events[i].version, events[i].date, events[i].category, events[i].severity, i.ToString(), "details");
				return events.Select(e => subscriber.Next(MessageNames.AddEventResponse, b => b[0].SoftwareSource == source)[0])
					.OrderBy(e => int.Parse(e.Summary)).ToList();
			}
		}

		public static string NewSource() => "source-" + Guid.NewGuid().ToString("N");
	}

	public class EventManagerServiceTests
	{
		[Fact]
		public void Start_ServiceConnectsAndStoresTheEventsItIsSent()
		{
			using (ProgramProcess.StartHub())
			using (var service = new ProgramProcess("sydavia.historianservice/bin/Debug/sydavia.historianservice.exe"))
			{
				ProgramProcess.WaitFor(() => service.Output.Contains("HistorianServerAgent connected"), TimeSpan.FromSeconds(60));
				using (var subscriber = new Subscriber())
				{
					var source = Events.NewSource();
					var component = Guid.NewGuid();
					var added = Events.Add(subscriber, source, (component, "1.0", DateTime.Now, EventSeverity.Info, "Test"));

					Assert.Equal(added[0].EventKey, Assert.Single(subscriber.Page(source)).EventKey);

					// Leave the machine's event log as it was.
					subscriber.RemoveEvents(component, "1.0");
					subscriber.Next(MessageNames.RemoveEventsResponse, b => true);
				}
			}
		}
	}

	/// <summary>
	/// The hub and a HistorianServerAgent in this process on a temporary data folder.
	/// </summary>
	public sealed class HistorianAgentFixture : IDisposable
	{
		private readonly ProgramProcess _hub;
		private readonly HistorianServerAgent _agent;
		private readonly string _dataPath = Path.Combine(Path.GetTempPath(), "EventManager.Tests." + Guid.NewGuid().ToString("N"));

		public HistorianAgentFixture()
		{
			ASDUConstants.ASDUDataPath = _dataPath;
			_hub = ProgramProcess.StartHub();
			_agent = new HistorianServerAgent(new SignalRMessageClientFactory(), "HistorianServerAgent");
			ProgramProcess.WaitFor(() => _agent.Status == AgentStatus.Connected, TimeSpan.FromSeconds(30));
		}

		public void Dispose()
		{
			_agent.Dispose();
			_hub.Dispose();
			Directory.Delete(_dataPath, true);
		}
	}

	public class HistorianAgentTests : IClassFixture<HistorianAgentFixture>
	{
		private static readonly DateTime Day = new DateTime(2020, 5, 10);

		[Fact]
		public void AddEvent_StoresOneRow_AndEveryConnectedSubscriberIsTold()
		{
			using (var first = new Subscriber())
			using (var second = new Subscriber())
			{
				var source = Events.NewSource();
				var date = Day.AddHours(12.5);
				var added = Events.Add(first, source, (Guid.NewGuid(), "1.0", date, EventSeverity.Warning, "Test"))[0];
				var toSecond = second.Next(MessageNames.AddEventResponse, b => b[0].SoftwareSource == source)[0];

				Assert.True(added.EventKey > 0);
				Assert.Equal(date, added.Date);
				Assert.Equal(added.EventKey, toSecond.EventKey);
				Assert.Equal(date, toSecond.Date);
				Assert.Equal(added.EventKey, Assert.Single(first.Page(source)).EventKey);
			}
		}

		[Fact]
		public void RequestEvents_NewestFirstTwentyAPage_NoNextPageAfterTheLast()
		{
			using (var subscriber = new Subscriber())
			{
				var source = Events.NewSource();
				var component = Guid.NewGuid();
				var added = Events.Add(subscriber, source, Enumerable.Range(0, 25)
					.Select(i => (component, "1.0", Day.AddMinutes(i), EventSeverity.Info, "Test")).ToArray());

				var first = subscriber.Page(source);
				Assert.Equal(20, first.Count);
				Assert.Equal(added.Select(e => e.EventKey).OrderByDescending(k => k).Take(20), first.Select(e => e.EventKey));
				Assert.True(subscriber.IsNextPageAvailable());

				var second = subscriber.Page(subscriber.GetNextPage);
				Assert.Equal(added.Select(e => e.EventKey).OrderByDescending(k => k).Skip(20), second.Select(e => e.EventKey));
				Assert.False(subscriber.IsNextPageAvailable());
			}
		}

		[Fact]
		public void RequestEvents_FiltersBySeverityVersionCategoryAndWholeDays()
		{
			using (var subscriber = new Subscriber())
			{
				var source = Events.NewSource();
				var component = Guid.NewGuid();
				var e = Events.Add(subscriber, source,
					(component, "1.0", Day.AddSeconds(-1), EventSeverity.Info, "Install"),
					(component, "1.0", Day, EventSeverity.Warning, "Install"),
					(component, "2.0", Day.AddDays(1).AddSeconds(-1), EventSeverity.Error, "Download"),
					(component, "2.0", Day.AddDays(1), EventSeverity.Critical, "Download"))
					.Select(x => x.EventKey).ToArray();

				int[] Keys(List<HistorianEventV1> page) => page.Select(x => x.EventKey).OrderBy(k => k).ToArray();
				int[] Of(params int[] i) => i.Select(x => e[x]).OrderBy(k => k).ToArray();

				Assert.Equal(Of(0, 1, 2, 3), Keys(subscriber.Page(source, severity: EventSeverity.Debug)));
				Assert.Equal(Of(1), Keys(subscriber.Page(source, severity: EventSeverity.Warning)));
				Assert.Equal(Of(2, 3), Keys(subscriber.Page(source, version: "2.0")));
				Assert.Equal(Of(0, 1), Keys(subscriber.Page(source, category: "Install")));
				Assert.Equal(Of(1, 2), Keys(subscriber.Page(source, start: Day.AddHours(15), end: Day.AddHours(1))));

				// The event viewer's call and a new subscriber's connect request: newest first, any severity.
				var newest = e.OrderByDescending(k => k);
				Assert.Equal(newest, subscriber.Page(() => ((IHistorianSubscriber)subscriber).RequestEvents()).Take(4).Select(x => x.EventKey));
				using (var late = new Subscriber())
					Assert.Equal(newest, late.ConnectPage.Take(4).Select(x => x.EventKey));
			}
		}

		[Fact]
		public void RemoveEvents_DeletesOnlyThatComponentVersion()
		{
			using (var subscriber = new Subscriber())
			{
				var source = Events.NewSource();
				var component = Guid.NewGuid();
				var other = Guid.NewGuid();
				var e = Events.Add(subscriber, source,
					(component, "1.0", Day, EventSeverity.Info, "Test"),
					(component, "1.0", Day, EventSeverity.Info, "Test"),
					(component, "2.0", Day, EventSeverity.Info, "Test"),
					(other, "1.0", Day, EventSeverity.Info, "Test"));

				subscriber.RemoveEvents(component, "1.0");
				subscriber.Next(MessageNames.RemoveEventsResponse, b => true);

				var left = subscriber.Page(source);
				Assert.Equal(new[] { (component, "2.0"), (other, "1.0") }.OrderBy(x => x.Item1),
					left.Select(x => (x.ComponentId, x.Version)).OrderBy(x => x.Item1));
			}
		}
	}
}
