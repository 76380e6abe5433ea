/*
 * The download jobs through the real programs: the tray app's beginsoftwareaction reaches the
 * software manager over the hub, its DownloadJob fetches the component from the repositories of
 * the mode in priority order, checks it, unpacks media, and reports on the hub (progress, state,
 * events for the event log, notifications, errors).
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;
using sydavia.asdu.common;
using sydavia.asdu.common.Security;
using sydavia.asdu.dataservice;
using sydavia.bellaro.dam;
using sydavia.asdu.common.Enums;
using sydavia.asdu.contract.v1;
using sydavia.asdu.ui.Model;
using sydavia.cloud.common.Enum;
using sydavia.historian.contract;
using sydavia.historian.contract.Messaging.v1;
using sydavia.tests;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Download.Tests
{
	public static class Expect
	{
		public static readonly TimeSpan Timeout = TimeSpan.FromSeconds(90);

		public static AddEventMsgV1 Event(this TrayApp trayApp, Component component, EventSeverity severity) =>
			trayApp.Next<AddEventMsgV1>("addevent", e => e.ComponentId == component.Id && e.Severity == severity, Timeout);

		public static NotificationMsgV1 Notification(this TrayApp trayApp, Component component) =>
			trayApp.Next<NotificationMsgV1>("notificationmessage", n => n.ComponentId == component.Id, Timeout);

		public static SoftwareActionErrorMessageV1 Error(this TrayApp trayApp, Component component, TimeSpan timeout) =>
			trayApp.Next<SoftwareActionErrorMessageV1>("softwareactionerror", m => m.ComponentId == component.Id, timeout);

		/// <summary>
		/// The file is in the download folder and the tray app heard of it: new state, event, notification.
		/// </summary>
		public static void Downloaded(this TrayApp trayApp, Component component)
		{
			Assert.NotNull(trayApp.Next<SoftwareStateChangedMsgV1>("softwarestatechanged", m => m.ComponentId == component.Id && m.State == SoftwareStates.Downloaded, Timeout));
			Assert.Equal(component.File, File.ReadAllBytes(component.DownloadedFile));
			Assert.False(File.Exists(component.DownloadedFile + ".part"));
			Assert.Equal("Download", trayApp.Event(component, EventSeverity.Info).Category);
			var notification = trayApp.Notification(component);
			Assert.Equal((SoftwareNotificationType.Information, SoftwareTaskTypes.Install), (notification.NotificationType, notification.NextTask));
		}

		/// <summary>
		/// The file was deleted and the tray app told why.
		/// </summary>
		public static void Refused(this TrayApp trayApp, Component component, string error)
		{
			Assert.Equal(error, trayApp.Error(component, Timeout)?.ErrorMessage);
			Assert.NotNull(trayApp.Event(component, EventSeverity.Error));
			var notification = trayApp.Notification(component);
			Assert.Equal((SoftwareNotificationType.Error, SoftwareTaskTypes.Download), (notification.NotificationType, notification.NextTask));
			Assert.False(File.Exists(component.DownloadedFile));
			Assert.False(File.Exists(component.DownloadedFile + ".part"));
		}
	}

	/// <summary>
	/// Bellaro40: the DAM first, then S3.
	/// </summary>
	public class DownloadTests : IClassFixture<Bellaro40SoftwareManager>
	{
		private readonly SoftwareManager _manager;

		public DownloadTests(Bellaro40SoftwareManager manager)
		{
			_manager = manager;
		}

		private TrayApp TrayApp => _manager.TrayApp;

		[Fact]
		public void Download_FromS3_WhenTheDamHasNoLocation_ResumingAPartialFile()
		{
			// An earlier attempt left the first part of the file.
			Directory.CreateDirectory(Path.GetDirectoryName(Repositories.FromS3.DownloadedFile));
			File.WriteAllBytes(Repositories.FromS3.DownloadedFile + ".part", Repositories.FromS3.File.Take(100000).ToArray());

			_manager.BeginDownload(Repositories.FromS3);

			Assert.NotNull(TrayApp.Next<SoftwareProgressMsgV1>("softwareprogress", m => m.ComponentId == Repositories.FromS3.Id, Expect.Timeout));
			TrayApp.Downloaded(Repositories.FromS3);
			// Only the missing bytes were asked of S3.
			var get = File.ReadLines(Repositories.S3Requests).Select(JObject.Parse).Last(r => (string)r["method"] == "GET" && ((string)r["url"]).Contains(Repositories.FromS3.Location));
			Assert.Equal("bytes=100000-", (string)get["headers"]["Range"]);
		}

		[Fact]
		public void Download_FromTheDam_WithoutAContentLength_UnpacksTheZipToTheComponentsFile()
		{
			_manager.BeginDownload(Repositories.FromDam);

			TrayApp.Downloaded(Repositories.FromDam);
		}

		[Fact]
		public void Download_OfIsoAndZipMedia_UnpacksThemInPlace_OverAnEarlierRunsFiles()
		{
			// An earlier run left the zip (the DAM's file) and what it unpacked.
			var zipFolder = Path.GetDirectoryName(Repositories.ZipMedia.DownloadedFile);
			Directory.CreateDirectory(zipFolder);
			File.WriteAllBytes(Repositories.ZipMedia.DownloadedFile, Repositories.ZipMedia.File);
			File.WriteAllBytes(Path.Combine(zipFolder, "setup.exe"), new byte[1]);

			_manager.BeginDownload(Repositories.IsoMedia);
			_manager.BeginDownload(Repositories.ZipMedia);

			TrayApp.Downloaded(Repositories.IsoMedia);
			TrayApp.Downloaded(Repositories.ZipMedia);
			var installer = _manager.Repositories.Installer;
			Assert.Equal(installer, File.ReadAllBytes(Path.Combine(Path.GetDirectoryName(Repositories.IsoMedia.DownloadedFile), "setup.exe")));
			Assert.Equal(installer, File.ReadAllBytes(Path.Combine(zipFolder, "setup.exe")));
			// The DAM handed back the zip it had: S3 was not asked for it.
			Assert.DoesNotContain(File.ReadLines(Repositories.S3Requests).Select(JObject.Parse), r => (string)r["method"] == "GET" && ((string)r["url"]).Contains(Repositories.ZipMedia.Location));
		}

		[Fact]
		public void Cancel_StopsARunningDownload()
		{
			_manager.BeginDownload(Repositories.Slow);
			// The action id comes from the service's reply to the request.
			var begun = TrayApp.Next<BeginSoftwareActionResponseMsgV1>("beginsoftwareactionresponse", m => m.ComponentId == Repositories.Slow.Id, Expect.Timeout);
			Assert.NotNull(begun);
			Assert.NotNull(TrayApp.Next<SoftwareProgressMsgV1>("softwareprogress", m => m.ComponentId == Repositories.Slow.Id, Expect.Timeout));

			TrayApp.SendMessage(new CancelSoftwareActionMsgV1 { ActionId = begun.ActionId });

			Assert.Equal("Download cancelled", TrayApp.Event(Repositories.Slow, EventSeverity.Info).Summary);
			// The job ends without a file or a partial one, and without an error report: the user asked for it.
			var folder = Path.GetDirectoryName(Repositories.Slow.DownloadedFile);
			ProgramProcess.WaitFor(() => !Directory.EnumerateFiles(folder).Any(), Expect.Timeout);
			Assert.Null(TrayApp.Error(Repositories.Slow, TimeSpan.FromSeconds(10)));
		}

		[Fact]
		public void DamRepository_AfterALocatedFile_DoesNotFetchItForAnUnlocatedOne()
		{
			var dam = new BellaroDamAssetRepository(new FileValidationTools(), () => new ProductMatrixReader(new ReaderWriterLockSlim()));
			var folder = Path.Combine(Repositories.Folder, "dam");
			Directory.CreateDirectory(folder);
			RepositoryOperationResult Pull(Component component) =>
				dam.Pull(component.Location, Path.Combine(folder, Path.GetFileName(component.Location) + ".part"), () => false, (p, s) => { }, (e, i) => { }, hash => true);

			Assert.Equal(RepositoryOperationResult.Success, Pull(Repositories.FromDam));
			Directory.Delete(folder, true);
			Directory.CreateDirectory(folder);
			Assert.Equal(RepositoryOperationResult.Error, Pull(Repositories.FromS3));
			Assert.Empty(Directory.GetFiles(folder));
		}

		[Fact]
		public void Download_WithAWrongHash_IsDeletedAndReported()
		{
			_manager.BeginDownload(Repositories.Tampered);

			TrayApp.Refused(Repositories.Tampered, "Error validating download");
		}

		[Fact]
		public void Download_OfAnUnsignedFile_IsDeletedAndReported()
		{
			_manager.BeginDownload(Repositories.Unsigned);

			TrayApp.Refused(Repositories.Unsigned, "Invalid signing certificate");
		}
	}

	/// <summary>
	/// Envision40: the file share first, then the tray app's copy (usermodepull).
	/// </summary>
	public class ShareDownloadTests : IClassFixture<Envision40SoftwareManager>
	{
		private readonly SoftwareManager _manager;

		public ShareDownloadTests(Envision40SoftwareManager manager)
		{
			_manager = manager;
		}

		private TrayApp TrayApp => _manager.TrayApp;

		[Fact]
		public void Download_FromTheShare_WithoutAskingTheTrayApp_OverALongerStalePartialFile()
		{
			Directory.CreateDirectory(Path.GetDirectoryName(Repositories.FromShare.DownloadedFile));
			File.WriteAllBytes(Repositories.FromShare.DownloadedFile + ".part", new byte[Repositories.FromShare.File.Length + 1]);

			_manager.BeginDownload(Repositories.FromShare);

			TrayApp.Downloaded(Repositories.FromShare);
			Assert.Null(TrayApp.Next<UserModePullMsgV1>("usermodepull", m => m.SourceName == Repositories.FromShare.Location, TimeSpan.Zero));
		}

		[Fact]
		public void Download_FallsBackToTheTrayAppsCopy_WhenTheShareLacksTheFile()
		{
			var component = Repositories.FromTrayApp;
			// The tray app's own handler answers; the share it reads (config.ini's) gets the file
			// once the service has failed to find it there and asks, as the user reaches a share
			// the service cannot.
			using (var settings = new TrayAppSettings())
			{
				var handler = new UserModeSystemIoRepositoryMessageHandler(settings, TrayApp.SendMessage);
				TrayApp.Handlers["usermodepullproceed"] = handler.UserModePullProceed;
				TrayApp.Handlers["usermodepullcancel"] = handler.UserModePullCancel;
				TrayApp.Handlers["usermodepull"] = message =>
				{
					var shared = Path.Combine(Repositories.Share, component.Location);
					Directory.CreateDirectory(Path.GetDirectoryName(shared));
					File.WriteAllBytes(shared, component.File);
					File.WriteAllText(shared + ".hash", Repositories.Md5(component.File));
					return handler.UserModePull(message);
				};
				_manager.BeginDownload(component);

				TrayApp.Downloaded(component);
			}
		}
	}
}
