/*
 * The software manager's scheduled jobs and service commands through the real programs (hub,
 * event manager, service): cleanup of installation media, IoT app-data registration, the archive
 * to the central repository, test events; and the update check, the service commands 200-203, a
 * config.ini edit read back while running and a malformed value.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.IO.Compression;
using System.Linq;
using MessageHubAgent;
using MessageHubAgent.Messaging;
using MessageHubCommon;
using Newtonsoft.Json.Linq;
using Quartz;
using SoftwareManager.Tests;
using sydavia.asdu.common;
using sydavia.asdu.common.Security;
using sydavia.asdu.contract.v1;
using sydavia.asdu.db.productmatrix;
using sydavia.asdu.db.productmatrix.model;
using sydavia.asdu.jobs;
using sydavia.historian.contract;
using sydavia.historian.contract.Messaging.v1;
using sydavia.historianclient;
using sydavia.tests;
using Xunit;
using Signer = Download.Tests.Signer;
using SoftwareTaskTypes = sydavia.asdu.common.Enums.SoftwareTaskTypes;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ScheduledJobs.Tests
{
	public class ScheduledJobsTests : IClassFixture<SoftwareManagerService>
	{
		private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(90);
		private static readonly JobKey UpdateCheckJobKey = new JobKey("9b0ff55b-fc84-46db-975c-02710ce7fce2", typeof(UpdateCheckJob).FullName);
		private readonly SoftwareManagerService _manager;

		public ScheduledJobsTests(SoftwareManagerService manager)
		{
			_manager = manager;
		}

		private TrayApp TrayApp => _manager.TrayApp;

		private AddEventMsgV1 EventSince(DateTime since, string category) =>
			TrayApp.Next<AddEventMsgV1>("addevent", e => e.Category == category && e.Date >= since.AddSeconds(-1), Timeout).FirstOrDefault();

		[Fact]
		public void Command200_RunsEveryJobNow_CleanupRemovesMediaOfMissingSupersededAndFailedComponents()
		{
			var since = DateTime.Now;
			_manager.Service.Send("200");

			Assert.NotNull(EventSince(since, "Cleanup"));
			Assert.NotNull(EventSince(since, "Update check"));
			// Viewer 1.0 is superseded by the installed 2.0; Checker is downloaded, not installed; Editor's download failed.
			Assert.False(Directory.Exists(SoftwareManagerService.Media("viewer1")));
			Assert.False(Directory.Exists(SoftwareManagerService.Media("checker")));
			Assert.False(Directory.Exists(SoftwareManagerService.Media("editor")));
			// Viewer 2.0 and Tool are installed and newest.
			Assert.True(File.Exists(SoftwareManagerService.Media("viewer2/setup.exe")));
			Assert.True(File.Exists(SoftwareManagerService.Media("tool/setup.exe")));
		}

		[Fact]
		public void IoTAppDataRegistration_WritesTheScheduleIntoTheFolderTheRegistryNames()
		{
			var schedule = Path.Combine(SoftwareManagerService.IotRoot, ASDUConstants.SydaviaConnectProductId, "schedule.json");
			ProgramProcess.WaitFor(() => File.Exists(schedule), Timeout);

			var json = JObject.Parse(File.ReadAllText(schedule));
			Assert.Equal(ASDUConstants.SydaviaConnectProductId, (string)json["productId"]);
			Assert.Equal("iot_2.iotApplicationConfig_1", (string)json["messageType"]);
		}

		[Fact]
		public void CentralArchive_PushesMediaAppDataAndProductMatrixAtStart_AndAFileAfterItsDownload()
		{
			string Shared(string path) => Path.Combine(SoftwareManagerService.Share, path);
			ProgramProcess.WaitFor(() => File.Exists(Shared("tool/setup.exe.hash")) && File.Exists(Shared("viewer2/setup.exe.hash")), Timeout);

			Assert.Equal(new FileValidationTools().ComputeHash(Shared("tool/setup.exe")), File.ReadAllText(Shared("tool/setup.exe.hash")));
			Assert.Equal("{}", File.ReadAllText(Shared($"AppData/{ASDUConstants.SydaviaConnectProductId}/config.json")));
			Assert.NotEmpty(Directory.GetFiles(SoftwareManagerService.Share, "ProductMatrix_archive_*.db"));
			// Only files of component versions are archived.
			Assert.False(File.Exists(Shared("editor/setup.exe.err")));
			Assert.False(File.Exists(Shared("checker/readme.txt")));

			// After a download, the download job queues the archive of that one file. Beta comes
			// from the DAM, whose valid ZIP is already in the download folder.
			using (var signer = new Signer(ProductMatrix.Folder))
			{
				var installer = signer.Sign(Signer.Executable);
				var zip = SoftwareManagerService.Media("beta/setup.zip");
				Directory.CreateDirectory(Path.GetDirectoryName(zip));
				using (var archive = new ZipArchive(File.Create(zip), ZipArchiveMode.Create))
				using (var entry = archive.CreateEntry("setup.exe").Open())
					entry.Write(installer, 0, installer.Length);
				var signed = Path.Combine(ProductMatrix.Folder, "beta-setup.exe");
				File.WriteAllBytes(signed, installer);
				var hashes = new FileValidationTools();
				using (var context = new ProductMatrixContext("name=ProductMatrixConnection"))
				{
					var beta = context.ComponentVersions.Single(v => v.Component_Id == ProductMatrix.Beta);
					beta.Hash = hashes.ComputeHash(signed);
					context.BellaroFileLocations.Add(new BellaroFileLocation { ComponentVersion = beta, LocationUri = "http://127.0.0.1:9/beta.zip", Hash = hashes.ComputeHash(zip) });
					context.SaveChanges();
				}

				TrayApp.SendMessage(new BeginSoftwareActionMsgV1 { ComponentId = ProductMatrix.Beta, ComponentVersion = "1.0", ActionType = SoftwareTaskTypes.Download });
				ProgramProcess.WaitFor(() => File.Exists(Shared("beta/setup.exe.hash")), Timeout);
				Assert.Equal(installer, File.ReadAllBytes(Shared("beta/setup.exe")));
			}
		}

		[Fact]
		public void TestEvents_AreRemovedAtStart_AndEachRunOfOneScheduledWithIdAndCntLogsAnEventAndCountsUp()
		{
			Assert.False(_manager.JobStoreClient.CheckExists(SoftwareManagerService.TestEventJobKey).Result);

			var id = Guid.NewGuid();
			_manager.JobStoreClient.ScheduleJob(JobBuilder.Create<CreateTestEventJob>().WithIdentity(SoftwareManagerService.TestEventJobKey).UsingJobData("Id", id.ToString()).UsingJobData("Cnt", 5).Build(),
				// Past the 30 s in which the service looks at its store, so that the runs are not late and one follows the other.
				TriggerBuilder.Create().StartAt(DateTimeOffset.Now.AddSeconds(35)).WithSimpleSchedule(s => s.WithIntervalInSeconds(5).WithRepeatCount(1)).Build()).Wait();

			var events = TrayApp.Next<AddEventMsgV1>("addevent", e => e.ComponentId == id, Timeout, 2);
			Assert.Equal(new[] { "5\r\n6\r\n6\r\nEnd", "6\r\n7\r\n7\r\nEnd" }, events.Select(e => e.Details));
			Assert.Equal(2, LoggedTestEvents(id, 2));
		}

		[Fact]
		public void UpdateCheck_LogsAnEventAndAnswersWithTheComponentList()
		{
			var since = DateTime.Now;
			var answers = TrayApp.Next<HubMessageBase>("getfullcomponentlistresponse", m => true, TimeSpan.Zero).Count;
			TrayApp.SendMessage(new BeginSoftwareActionMsgV1 { ActionType = SoftwareTaskTypes.UpdateCheck });

			Assert.Equal(EventSeverity.Info, EventSince(since, "Update check")?.Severity);
			var lists = TrayApp.Next<GetFullComponentsListResponseMsgV1>("getfullcomponentlistresponse", m => true, Timeout, answers + 1);
			Assert.Contains(lists.Last().Components, c => c.ComponentId == ProductMatrix.Editor);
		}

		[Fact]
		public void Commands201To203_LogTheScheduleAndRunTheUnattendedInstallSchedulerNowAndSoon()
		{
			const string run = "Running the unattended installer scheduler job";
			int Count(string text) => _manager.Service.Output.Split(new[] { text }, StringSplitOptions.None).Length - 1;
			int Runs() => Count(run);

			// A one-time job that ends while 201 reads the schedule fails that listing (the host logs
			// it and goes on), so the listing is asked for again until one is logged.
			ProgramProcess.WaitFor(() =>
			{
				var listings = Count("command 201 done");
				_manager.Service.Send("201");
				ProgramProcess.WaitFor(() => Count("command 201 done") > listings, Timeout);
				return _manager.Service.Output.Contains("---Job Schedule---");
			}, Timeout);
			Assert.Contains("Type:" + typeof(CleanupJob).FullName, _manager.Service.Output);

			// A run that command 200 left queued may start beside the ones asked for here, so each
			// step waits for a further run, not for an exact count.
			var before = Runs();
			_manager.Service.Send("202");
			ProgramProcess.WaitFor(() => Runs() > before, Timeout);
			before = Runs();
			_manager.Service.Send("203");
			ProgramProcess.WaitFor(() => Runs() > before, Timeout);
		}

		[Fact]
		public void ConfigEdits_AreReadBackWhileRunning_AndAMalformedStartTimeFallsBackToMidnight()
		{
			TimeSpan? UpdateCheckTime() => _manager.JobStoreClient.GetTriggersOfJob(UpdateCheckJobKey).Result.SingleOrDefault()?.GetNextFireTimeUtc()?.ToLocalTime().TimeOfDay;

			SettingsFile.Edit(ASDUConstants.ASDUConfigFile, settings => settings.WriteSetting("UpdateCheck", "StartTime", "05:30:00"));
			ProgramProcess.WaitFor(() => UpdateCheckTime() == new TimeSpan(5, 30, 0), Timeout);

			SettingsFile.Edit(ASDUConstants.ASDUConfigFile, settings => settings.WriteSetting("UpdateCheck", "StartTime", "half past five"));
			ProgramProcess.WaitFor(() => UpdateCheckTime() == TimeSpan.Zero, Timeout);
			Assert.False(_manager.Service.HasExited);
		}

		/// <summary>
		/// How many test events of that component the event manager holds, as the tray app reads
		/// them, once there are as many as expected or after 30 s.
		/// </summary>
		private static int LoggedTestEvents(Guid componentId, int expected)
		{
			using (var subscriber = new HistorianSubscriber("scheduledjobs-events", new SignalRMessageClientFactory()))
			{
				var pages = new BlockingCollection<int>();
				subscriber.OnEventsReceived += (s, e) => pages.Add(e.Events.Count(h => h.ComponentId == componentId));
				subscriber.Start();
				// The unfiltered page a subscriber gets on connecting is left aside.
				pages.TryTake(out _, TimeSpan.FromSeconds(30));
				var count = 0;
				var end = DateTime.UtcNow.AddSeconds(30);
				while (count < expected && DateTime.UtcNow < end)
				{
					subscriber.RequestEvents("EventTest", null, null, EventSeverity.Debug, null, null);
					pages.TryTake(out count, TimeSpan.FromSeconds(5));
				}

				return count;
			}
		}
	}
}
