/*
 * The software manager service through the real programs under Mono (hub, event manager and
 * service): it starts with the default settings, stores its recurring jobs, starts again on the
 * job store it made, answers the tray app's first request (getfullcomponentlist) with the
 * components of the product matrix, and logs the install check in the event log.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using MessageHubAgent;
using MessageHubAgent.Messaging;
using MessageHubCommon;
using sydavia.asdu.common;
using sydavia.asdu.common.Enums;
using sydavia.asdu.contract.v1;
using sydavia.historian.contract;
using sydavia.historian.contract.Messaging.v1;
using sydavia.historianclient;
using sydavia.tests;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SoftwareManager.Tests
{
	public class ServiceTests : IDisposable
	{
		private const string ServiceExe = "sydavia.scheduler.servicehost/bin/Debug/sydavia.scheduler.servicehost.exe";
		private static readonly string JobStore = Path.Combine(ASDUConstants.ASDUDataPath, "SchedulerTaskStore-1.4.0.db");
		private readonly string _savedConfig;

		public ServiceTests()
		{
			// The service starts from the default settings, which it writes on first start.
			_savedConfig = File.Exists(ASDUConstants.ASDUConfigFile) ? File.ReadAllText(ASDUConstants.ASDUConfigFile) : null;
			File.Delete(ASDUConstants.ASDUConfigFile);
			File.Delete(JobStore);
		}

		public void Dispose()
		{
			File.Delete(ASDUConstants.ASDUConfigFile);
			if (_savedConfig != null) File.WriteAllText(ASDUConstants.ASDUConfigFile, _savedConfig);
		}

		[Fact]
		public void Service_StartsWithDefaultSettingsAndAgainOnItsJobStore_AndListsTheComponents()
		{
			ProductMatrix.Write();
			var started = DateTime.Now;

			using (ProgramProcess.StartHub())
			using (new ProgramProcess("sydavia.historianservice/bin/Debug/sydavia.historianservice.exe"))
			using (var client = new SignalRMessageClientFactory().GetMessageClientRpc(new AgentConfiguration("trayapp"), new Logger("trayapp")))
			{
				client.Start();
				ProgramProcess.WaitFor(() => client.Status == AgentStatus.Connected, TimeSpan.FromSeconds(30));

				using (var service = new ProgramProcess(ServiceExe))
				{
					var components = RequestComponentList(client, service);

					Assert.True(File.Exists(ASDUConstants.ASDUConfigFile));
					var viewer = components.Single(c => c.ComponentId == ProductMatrix.Viewer);
					Assert.Equal(("2.0", SoftwareStates.UpdatesAvailable, "1.0"), (viewer.Version, viewer.State, viewer.UpdatesVersion));
					Assert.Equal(SoftwareStates.Installed, components.Single(c => c.ComponentId == ProductMatrix.Tool).State);
					Assert.Equal(SoftwareStates.NotInstalled, components.Single(c => c.ComponentId == ProductMatrix.Editor).State);
					Assert.Contains(EventsSince(started), e => e.ComponentId == ASDUConstants.ASDUEventGuid && e.Category == "Install check");
					Assert.Subset(new HashSet<string>(StoredJobTypes()), new HashSet<string>(new[] { "CleanupJob", "UpdateCheckJob", "CentralizedRepositoryArchiveJob", "UnattendedInstallSchedulerJob" }.Select(j => "sydavia.asdu.jobs." + j)));
				}

				using (var service = new ProgramProcess(ServiceExe))
				{
					Assert.Contains(RequestComponentList(client, service), c => c.ComponentId == ProductMatrix.Viewer);
				}
			}
		}

		/// <summary>
		/// The events logged since the given time, as the tray app reads them, once the list holds an
		/// install check (the service logs it just after answering) or after 30 s.
		/// </summary>
		private static List<HistorianEventV1> EventsSince(DateTime start)
		{
			using (var subscriber = new HistorianSubscriber("trayapp-events", new SignalRMessageClientFactory()))
			{
				var pages = new BlockingCollection<List<HistorianEventV1>>();
				subscriber.OnEventsReceived += (s, e) => pages.Add(e.Events.ToList());
				subscriber.Start();
				// The unfiltered page a subscriber gets on connecting is left aside.
				pages.TryTake(out _, TimeSpan.FromSeconds(30));
				var events = new List<HistorianEventV1>();
				var end = DateTime.UtcNow.AddSeconds(30);
				while (DateTime.UtcNow < end && !events.Any(e => e.Category == "Install check"))
				{
					subscriber.RequestEvents(null, null, null, EventSeverity.Debug, start, null);
					if (pages.TryTake(out var page, TimeSpan.FromSeconds(5))) events = page;
				}

				return events;
			}
		}

		private static IEnumerable<string> StoredJobTypes()
		{
			using (var store = new SQLiteConnection($"Data Source={JobStore};Read Only=True"))
			using (var command = new SQLiteCommand("SELECT JOB_GROUP FROM QRTZ_JOB_DETAILS", store))
			{
				store.Open();
				using (var reader = command.ExecuteReader())
					while (reader.Read())
						yield return reader.GetString(0);
			}
		}

		private static List<sydavia.asdu.contract.SoftwareComponent> RequestComponentList(IMessageClientRpc client, ProgramProcess service)
		{
			// Requests sent before the service has joined the hub reach no one, so they are repeated;
			// so is one whose first reply was the "Updates available" notification that the service
			// also sends to the requester (the two can overtake each other on the hub).
			var end = DateTime.UtcNow.AddSeconds(180);
			while (DateTime.UtcNow < end && !service.HasExited)
			{
				var request = client.BeginSendMessageRpc(new GetFullComponentsListMsgV1(), timeout: TimeSpan.FromSeconds(10));
				request.AsyncWaitHandle.WaitOne();
				var reply = client.EndSendMessageRpc(request);
				if (reply?.MsgBase.Message == "getfullcomponentlistresponse")
					return reply.GetMessage<GetFullComponentsListResponseMsgV1>().Components;
			}

			throw new Exception("No getfullcomponentlistresponse. Service output:\n" + service.Output);
		}
	}
}
