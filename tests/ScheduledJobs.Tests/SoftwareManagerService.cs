/*
 * The hub, the event manager and the software manager service (its ServiceClass in the test
 * harness, which passes service commands on) under Mono, in the Edge mode (BellaroOxygen) that
 * archives to a file share. The download folder holds media of the test product matrix; the share
 * and the SYDAVIA Connect app-data folder are temp folders, the app-data root is named in Mono's
 * registry, and the job store is seeded with a test-event job for the service to remove at start.
 * A stand-in for the tray app keeps every hub message. What it changes is put back afterwards.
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
using Microsoft.Win32;
using Quartz;
using SoftwareManager.Tests;
using sydavia.asdu.common;
using sydavia.asdu.jobs;
using sydavia.tests;

namespace ScheduledJobs.Tests
{
	public sealed class TrayApp : MessageAgentBase
	{
		private readonly List<MessageParams> _received = new List<MessageParams>();

		public TrayApp() : base(new SignalRMessageClientFactory(), new AgentConfiguration("scheduledjobs-tests"), new Logger("scheduledjobs-tests"))
		{
			ConnectAsync();
			ProgramProcess.WaitFor(() => Status == AgentStatus.Connected, TimeSpan.FromSeconds(30));
		}

		public override string Name => "scheduledjobs-tests";

		private BlockingCollection<MessageParams> Inbox { get; } = new BlockingCollection<MessageParams>();

		protected override Dictionary<string, Func<MessageParams, HubMessageBase>> Messages => null;

		protected override void ReceivedMessage(MessageParams msg) => Inbox.Add(msg);

		/// <summary>
		/// Every message of that name that matches, received so far or within the timeout, once
		/// there are as many as asked for.
		/// </summary>
		public List<T> Next<T>(string name, Func<T, bool> match, TimeSpan timeout, int count = 1) where T : HubMessageBase
		{
			var end = DateTime.UtcNow + timeout;
			List<T> Matches() => _received.Where(m => m.MsgBase.Message == name).Select(m => m.GetMessage<T>()).Where(match).ToList();
			while (Matches().Count < count && Inbox.TryTake(out var message, Math.Max(0, (int)(end - DateTime.UtcNow).TotalMilliseconds)))
				_received.Add(message);
			return Matches();
		}
	}

	public sealed class SoftwareManagerService : IDisposable
	{
		public static readonly string Share = Path.Combine(ProductMatrix.Folder, "share");
		public static readonly string IotRoot = Path.Combine(ProductMatrix.Folder, "iot");
		public static readonly string JobStore = Path.Combine(ASDUConstants.ASDUDataPath, "SchedulerTaskStore-1.4.0.db");
		private const string ConnectKey = @"Software\SYDAVIA Imaging\SYDAVIA Connect";
		private readonly string _savedConfig;
		private readonly object _savedIotRoot;
		private readonly ProgramProcess _hub;
		private readonly ProgramProcess _events;
		public readonly ProgramProcess Service;
		public readonly TrayApp TrayApp;
		public readonly IScheduler JobStoreClient;

		public SoftwareManagerService()
		{
			// No run reaches AWS: the S3 client of the Edge mode is pointed at a closed local port.
			Environment.SetEnvironmentVariable("AWS_ENDPOINT_URL_S3", "http://127.0.0.1:9");
			if (Directory.Exists(ProductMatrix.Folder)) Directory.Delete(ProductMatrix.Folder, true);
			ProductMatrix.Write();
			Sql(ProductMatrix.DatabaseFile,
				$"UPDATE ComponentVersions SET Location = 'viewer1/setup.exe' WHERE Component_Id = '{ProductMatrix.Viewer}' AND Version = '1.0'",
				$"UPDATE ComponentVersions SET Location = 'viewer2/setup.exe' WHERE Component_Id = '{ProductMatrix.Viewer}' AND Version = '2.0'",
				$"UPDATE ComponentVersions SET Location = 'tool/setup.exe' WHERE Component_Id = '{ProductMatrix.Tool}'",
				$"UPDATE ComponentVersions SET Location = 'checker/setup.exe' WHERE Component_Id = '{ProductMatrix.Checker}'",
				$"UPDATE ComponentVersions SET Location = 'beta/setup.exe' WHERE Component_Id = '{ProductMatrix.Beta}'");
			// Both Viewer versions are installed here.
			File.WriteAllText(Path.Combine(ProductMatrix.Folder, "viewer2.marker"), "");
			foreach (var file in new[] { "viewer1/setup.exe", "viewer2/setup.exe", "editor/setup.exe.err", "tool/setup.exe", "checker/setup.exe", "checker/readme.txt" })
			{
				Directory.CreateDirectory(Path.GetDirectoryName(Media(file)));
				File.WriteAllText(Media(file), file);
			}
			Directory.CreateDirectory(Share);
			Directory.CreateDirectory(Path.Combine(IotRoot, ASDUConstants.SydaviaConnectProductId));
			File.WriteAllText(Path.Combine(IotRoot, ASDUConstants.SydaviaConnectProductId, "config.json"), "{}");

			_savedConfig = File.Exists(ASDUConstants.ASDUConfigFile) ? File.ReadAllText(ASDUConstants.ASDUConfigFile) : null;
			File.WriteAllText(ASDUConstants.ASDUConfigFile,
				$"[Downloads]\nAutoExecute=False\nDownloadLocation={ProductMatrix.DownloadFolder}\n" +
				$"[RestrictedInternet]\nMode=BellaroOxygen\nNetworkShare={Share}\n" +
				"[ServiceStartup]\nLaunchTrayApplicationOnStart=False\n");
			using (var key = Registry.LocalMachine.CreateSubKey(ConnectKey))
			{
				_savedIotRoot = key.GetValue("IotAppDataRoot");
				key.SetValue("IotAppDataRoot", IotRoot);
			}

			// The job store as the service makes it, holding a test-event job from an earlier run.
			File.Delete(JobStore);
			Sql(JobStore, File.ReadAllText(Path.Combine(ProgramProcess.RepositoryRoot, "sydavia.scheduler.servicehost/tables_sqlite.sql")));
			JobStoreClient = JobStoreScheduler.Open(JobStore);
			JobStoreClient.ScheduleJob(JobBuilder.Create<CreateTestEventJob>().WithIdentity(TestEventJobKey).UsingJobData("Id", Guid.NewGuid().ToString()).UsingJobData("Cnt", 0).Build(),
				TriggerBuilder.Create().StartAt(DateTimeOffset.Now.AddDays(1)).Build()).Wait();

			_hub = ProgramProcess.StartHub();
			_events = new ProgramProcess("sydavia.historianservice/bin/Debug/sydavia.historianservice.exe");
			TrayApp = new TrayApp();
			Service = new ProgramProcess("tests/ScheduledJobs.Tests/ServiceHarness/bin/Debug/ServiceHarness.exe");
			// The service runs an update check when it joins the hub; its answer tells that it runs.
			if (TrayApp.Next<HubMessageBase>("getfullcomponentlistresponse", m => true, TimeSpan.FromSeconds(180)).Count == 0)
				throw new Exception("The service did not start:\n" + Service.Output);
		}

		public static readonly JobKey TestEventJobKey = new JobKey(CreateTestEventJob.JobID.ToString(), typeof(CreateTestEventJob).FullName);

		public static string Media(string relativePath) => Path.Combine(ProductMatrix.DownloadFolder, relativePath);

		public static void Sql(string database, params string[] commands)
		{
			using (var connection = new SQLiteConnection($"Data Source={database}"))
			{
				connection.Open();
				foreach (var text in commands)
					using (var command = new SQLiteCommand(text, connection))
						command.ExecuteNonQuery();
			}
		}

		public void Dispose()
		{
			TrayApp.Dispose();
			Service.Dispose();
			_events.Dispose();
			_hub.Dispose();
			JobStoreClient.Shutdown().Wait();
			// What the service wrote, for looking into a failure.
			File.WriteAllText(Path.Combine(ProductMatrix.Folder, "service.log"), Service.Output);
			File.Delete(ASDUConstants.ASDUConfigFile);
			if (_savedConfig != null) File.WriteAllText(ASDUConstants.ASDUConfigFile, _savedConfig);
			using (var key = Registry.LocalMachine.CreateSubKey(ConnectKey))
			{
				if (_savedIotRoot == null) key.DeleteValue("IotAppDataRoot", false);
				else key.SetValue("IotAppDataRoot", _savedIotRoot);
			}
		}
	}
}
