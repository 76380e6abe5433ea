/*
 * Installing through the real programs: the tray app's beginsoftwareaction Install (InstallJob),
 * the unattended install at the [AutoInstall] time (UnattendedInstallSchedulerJob's chains of
 * download, UnattendedInstallJob and install check), the answers to its reminder
 * (autoinstallnotificationresponse), the notifications NotifyJob sends, the install check's
 * automatic downloads at the [UpdateCheck] start time and an unattended install of an unsigned installer.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Threading;
using Quartz;
using sydavia.asdu.common;
using sydavia.asdu.common.Enums;
using sydavia.asdu.contract.v1;
using sydavia.asdu.jobs;
using sydavia.historian.contract;
using sydavia.historian.contract.Messaging.v1;
using sydavia.tests;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Install.Tests
{
	public class InstallTests : IClassFixture<InstallService>
	{
		private const string UnattendedInstallSchedulerJob = "BB14681B-25F0-4D38-9A72-CF6324C00F98";
		private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(60);
		private readonly InstallService _service;

		public InstallTests(InstallService service)
		{
			_service = service;
		}

		[Fact]
		public void Install_OfADownloadedComponent_AsksTheTrayAppToRunItsInstaller_ElseDownloadsIt()
		{
			foreach (var component in new[] { InstallService.Editor, InstallService.Paint })
				_service.TrayApp.SendMessage(new BeginSoftwareActionMsgV1 { ComponentId = component.Id, ComponentVersion = "1.0", ActionType = SoftwareTaskTypes.Install, NextSoftwareState = SoftwareStates.Downloaded });

			var run = _service.Expect<RunInstallationCommandMsgV1>("runinstallation", m => m.ComponentId == InstallService.Editor.Id, Timeout);
			Assert.Equal((InstallService.Editor.DownloadedFile, InstallService.Editor.Command), (run.File, run.Arguments));
			_service.Expect<AddEventMsgV1>("addevent", e => e.ComponentId == InstallService.Editor.Id && e.Category == "Install", Timeout);

			_service.Expect<SoftwareStateChangedMsgV1>("softwarestatechanged", m => m.ComponentId == InstallService.Paint.Id && m.State == SoftwareStates.PendingDownload, Timeout);
			ProgramProcess.WaitFor(() => File.Exists(InstallService.Paint.DownloadedFile), Timeout);
			Assert.Null(_service.TrayApp.Next<RunInstallationCommandMsgV1>("runinstallation", m => m.ComponentId == InstallService.Paint.Id, TimeSpan.Zero));
		}

		[Fact]
		public void Notify_TellsTheTrayAppThatUpdatesAreAvailable()
		{
			var notification = _service.Expect<NotificationMsgV1>("notificationmessage", m => m.Title == "Updates available", Timeout);
			Assert.Equal((SoftwareNotificationType.Success, "There are updates available for download", SoftwareTaskTypes.ShowMainWindow),
				(notification.NotificationType, notification.NotificationMessage, notification.NextTask));
		}

		[Fact]
		public void InstallCheck_AtTheUpdateCheckStartTime_DownloadsTheAvailableUpdates()
		{
			var notes = InstallService.Notes;
			// The check must run within the start minute.
			if (DateTime.Now.Second > 40) Thread.Sleep(TimeSpan.FromSeconds(61 - DateTime.Now.Second));
			SetAutoDownload("True", DateTime.Now.ToString("HH:mm:00"));
			try
			{
				_service.TrayApp.SendMessage(new GetFullComponentsListMsgV1());

				_service.Expect<AddEventMsgV1>("addevent", e => e.Category == "Automatic download" && e.Summary == notes.Name, Timeout);
				ProgramProcess.WaitFor(() => File.Exists(notes.DownloadedFile), Timeout);
			}
			finally
			{
				SetAutoDownload("False", "00:00:00");
			}
		}

		[Fact]
		public void UnattendedInstall_OfAnUnsignedInstaller_DoesNotStartIt_AndReportsAnError()
		{
			var unsigned = InstallService.Unsigned;
			_service.RunNow(JobBuilder.Create<UnattendedInstallJob>().UsingJobData("componentId", unsigned.Id.ToString()).UsingJobData("componentVersion", "1.0").Build());

			var notification = _service.Expect<NotificationMsgV1>("notificationmessage", m => m.ComponentId == unsigned.Id, TimeSpan.FromSeconds(90));
			Assert.Equal((SoftwareNotificationType.Error, "Install", "Component install failed:  Unsigned"), (notification.NotificationType, notification.Title, notification.NotificationMessage));
			_service.Expect<AddEventMsgV1>("addevent", e => e.ComponentId == unsigned.Id && e.Severity == EventSeverity.Error, Timeout);
			Assert.False(File.Exists(unsigned.Marker));
		}

		[Fact]
		public void UnattendedInstall_AtTheScheduledMinute_DownloadsAndRunsTheSilentInstaller()
		{
			var viewer = InstallService.Viewer;
			var chain = Reminder(viewer);
			Assert.True(DateTime.Now >= _service.AutoInstallTime, "the reminder came before the [AutoInstall] time");
			ProgramProcess.WaitFor(() => ChainJobs(chain) == 3, Timeout);

			// The chain starts two minutes after the reminder.
			_service.Expect<SoftwareStateChangedMsgV1>("softwarestatechanged", m => m.ComponentId == viewer.Id && m.State == SoftwareStates.Installed, TimeSpan.FromMinutes(4));
			Assert.True(File.Exists(viewer.DownloadedFile));
			// The chain's download step finishes as a requested download does.
			_service.Expect<AddEventMsgV1>("addevent", e => e.ComponentId == viewer.Id && e.Category == "Download" && e.Details == "Viewer 2.0 downloaded successfully. Click to begin installation.", Timeout);
			Assert.Equal($"{viewer.Marker} /silent", File.ReadAllText(viewer.Marker));
			var notification = _service.Expect<NotificationMsgV1>("notificationmessage", m => m.ComponentId == viewer.Id && m.Title == "Install", Timeout);
			Assert.Equal((SoftwareNotificationType.Success, "Viewer installed successfully", SoftwareTaskTypes.UpdateCheck),
				(notification.NotificationType, notification.NotificationMessage, notification.NextTask));
			_service.Expect<AddEventMsgV1>("addevent", e => e.ComponentId == viewer.Id && e.Summary == "Install complete" && e.Severity == EventSeverity.Info, Timeout);
			// The install check that ends the chain finds version 2.0 installed.
			_service.Expect<AddEventMsgV1>("addevent", e => e.ComponentId == viewer.Id && e.Summary == "Installation" && e.Severity == EventSeverity.Info, Timeout);
			// A component whose installer has no silent command is left to the user.
			Assert.Null(_service.TrayApp.Next<AutoInstallNotificationMsgV1>("autoinstallnotification", m => m.NotificationMessage.StartsWith("Notes"), TimeSpan.Zero));
		}

		[Fact]
		public void AutoInstallResponse_OneHourMovesTheInstallAnHourLater_NextTimeDropsIt()
		{
			var oneHour = Reminder(InstallService.Tool);
			var nextTime = Reminder(InstallService.Driver);
			ProgramProcess.WaitFor(() => ChainJobs(oneHour) == 3 && ChainJobs(nextTime) == 3, Timeout);

			_service.TrayApp.SendMessage(new AutoInstallNotificationResponseMsgV1 { Action = "onehour", ChainedJobId = oneHour });
			_service.TrayApp.SendMessage(new AutoInstallNotificationResponseMsgV1 { Action = "nexttime", ChainedJobId = nextTime });
			var answered = DateTimeOffset.UtcNow;

			ProgramProcess.WaitFor(() => ChainJobs(oneHour) == 0 && ChainJobs(nextTime) == 0 && Triggers(oneHour).Count == 1, Timeout);
			var (job, nextFire) = Triggers(oneHour).Single();
			Assert.Equal(UnattendedInstallSchedulerJob, job, StringComparer.OrdinalIgnoreCase);
			Assert.InRange(nextFire, answered.AddHours(1).AddSeconds(-5), answered.AddHours(1).AddSeconds(30));
			Assert.Empty(Triggers(nextTime));
			// The scheduled days stay.
			Assert.NotEmpty(Triggers("weeklyTriggers"));
		}

		/// <summary>
		/// The chain id of the reminder the service sent for that component's update.
		/// </summary>
		private string Reminder(Component component)
		{
			var wait = _service.AutoInstallTime - DateTime.Now + TimeSpan.FromMinutes(1);
			var reminder = _service.Expect<AutoInstallNotificationMsgV1>("autoinstallnotification", m => m.NotificationMessage == $"{component.Name} 2.0 will be installed automatically.", wait > Timeout ? wait : Timeout);
			Assert.Equal("Automatic installation", reminder.Title);
			return reminder.ChainedJobId;
		}

		private static void SetAutoDownload(string autoExecute, string updateCheckStartTime) =>
			SettingsFile.Edit(ASDUConstants.ASDUConfigFile, settings =>
			{
				settings.WriteSetting("Downloads", "AutoExecute", autoExecute);
				settings.WriteSetting("UpdateCheck", "StartTime", updateCheckStartTime);
			});

		private static int ChainJobs(string chain) =>
			Query("SELECT COUNT(*) FROM QRTZ_JOB_DETAILS WHERE JOB_GROUP = @g", chain, r => r.GetInt32(0)).Single();

		private static List<(string Job, DateTimeOffset NextFire)> Triggers(string group) =>
			Query("SELECT JOB_NAME, NEXT_FIRE_TIME FROM QRTZ_TRIGGERS WHERE TRIGGER_GROUP = @g", group, r => (r.GetString(0), new DateTimeOffset(r.GetInt64(1), TimeSpan.Zero)));

		private static List<T> Query<T>(string sql, string group, Func<SQLiteDataReader, T> read)
		{
			using (var store = new SQLiteConnection($"Data Source={Path.Combine(ASDUConstants.ASDUDataPath, "SchedulerTaskStore-1.4.0.db")};Read Only=True"))
			using (var command = new SQLiteCommand(sql, store))
			{
				store.Open();
				command.Parameters.AddWithValue("@g", group);
				using (var reader = command.ExecuteReader())
				{
					var rows = new List<T>();
					while (reader.Read()) rows.Add(read(reader));
					return rows;
				}
			}
		}
	}
}
