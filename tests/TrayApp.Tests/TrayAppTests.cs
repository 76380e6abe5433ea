/*
 * The tray app's plain classes, run under Mono without WPF: the user-mode pull that answers the
 * service's usermodepull, the package install's rules for a group missing from the machine
 * and for a package passed while the app is still connecting, and the software page's tabs and
 * list rebuilds.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using MessageHubAgent;
using MessageHubCommon;
using Microsoft.Toolkit.Uwp.Notifications;
using Newtonsoft.Json.Linq;
using sydavia.asdu.common;
using sydavia.asdu.common.Enums;
using sydavia.asdu.common.Interfaces;
using sydavia.asdu.contract.v1;
using sydavia.asdu.ui.Model;
using sydavia.asdu.ui.ViewModel;
using sydavia.cloud.common.Enum;
using sydavia.scheduler.common;
using Xunit;

namespace TrayApp.Tests
{
	public class TrayAppTests : IDisposable
	{
		private readonly string _dir = Path.Combine(Path.GetTempPath(), "trayapp-" + Guid.NewGuid());

		public TrayAppTests()
		{
			Directory.CreateDirectory(_dir);
		}

		public void Dispose()
		{
			Directory.Delete(_dir, true);
		}

		private class Configuration : ISchedulerConfigurationService
		{
			public ASDUDownloadConfiguration UpdateCheckConfiguration { get; } = new ASDUDownloadConfiguration();
			public ASDUDownloadConfiguration DownloadConfiguration { get; } = new ASDUDownloadConfiguration();
			public JobConfiguration CleanupConfiguration { get; } = new JobConfiguration();
			public InstallCheckConfiguration InstallCheckConfiguration { get; } = new InstallCheckConfiguration();
			public UnattendedInstallSchedulerConfiguration UnattendedInstallSchedulerConfiguration { get; } = new UnattendedInstallSchedulerConfiguration();
			public EventHandler UpdatesReadHandler { get; set; }
			public bool LaunchTrayApplicationOnStart => false;
		}

		private static MessageParams Received(HubMessageBase message)
		{
			return new MessageParams { Message = JObject.FromObject(message) };
		}

		[Fact]
		public void UserModePullCopiesFromTheShareOnceTheServiceProceeds()
		{
			var share = Directory.CreateDirectory(Path.Combine(_dir, "share")).FullName;
			File.WriteAllText(Path.Combine(share, "setup.exe"), "installer");
			File.WriteAllText(Path.Combine(share, "setup.exe.hash"), "abc");
			var destination = Path.Combine(_dir, "setup.exe");
			var config = new Configuration();
			config.DownloadConfiguration.NetworkShare = share;
			var sent = new BlockingCollection<HubMessageBase>();
			var handler = new UserModeSystemIoRepositoryMessageHandler(config, sent.Add);
			var requestId = Guid.NewGuid();

			handler.UserModePull(Received(new UserModePullMsgV1 { RequestId = requestId, SourceName = "setup.exe", DestinationFilePath = destination }));

			Assert.True(sent.TryTake(out var first, 10000));
			var proceed = Assert.IsType<UserModePullMsgResponseV1>(first);
			Assert.Equal(PullResponseType.Proceed, proceed.Response);
			Assert.Equal("abc", proceed.Hash);
			handler.UserModePullProceed(Received(new UserModePullProceedMsgV1 { RequestId = requestId, Proceed = true }));

			UserModePullMsgResponseV1 last;
			do
			{
				Assert.True(sent.TryTake(out var next, 10000));
				last = (UserModePullMsgResponseV1)next;
				Assert.Equal(requestId, last.RequestId);
			} while (last.Response != PullResponseType.Complete);

			Assert.Equal(RepositoryOperationResult.Success, last.CompleteResult);
			Assert.Equal("installer", File.ReadAllText(destination));
		}

		[Fact]
		public void UserModePullRefusedByTheServiceCopiesNothing()
		{
			var share = Directory.CreateDirectory(Path.Combine(_dir, "share")).FullName;
			File.WriteAllText(Path.Combine(share, "setup.exe"), "installer");
			var destination = Path.Combine(_dir, "setup.exe");
			var config = new Configuration();
			config.DownloadConfiguration.NetworkShare = share;
			var sent = new BlockingCollection<HubMessageBase>();
			var handler = new UserModeSystemIoRepositoryMessageHandler(config, sent.Add);
			var requestId = Guid.NewGuid();

			handler.UserModePull(Received(new UserModePullMsgV1 { RequestId = requestId, SourceName = "setup.exe", DestinationFilePath = destination }));
			Assert.True(sent.TryTake(out _, 10000));
			handler.UserModePullProceed(Received(new UserModePullProceedMsgV1 { RequestId = requestId, Proceed = false }));

			Assert.True(sent.TryTake(out var complete, 10000));
			Assert.Equal(PullResponseType.Complete, ((UserModePullMsgResponseV1)complete).Response);
			Assert.NotEqual(RepositoryOperationResult.Success, ((UserModePullMsgResponseV1)complete).CompleteResult);
			Assert.False(File.Exists(destination));
		}

		private class Provider : ISoftwareProvider
		{
			public List<SoftwareModel> Software { get; } = new List<SoftwareModel>();
			// Nothing is listed before the provider has connected.
			public IEnumerable<SoftwareModel> GetSoftware() => IsAvailable ? Software : new List<SoftwareModel>();
			public EventHandler<SoftwareListUpdateEventArg> SoftwareUpdatedEventHandler { get; set; }
			public void CheckForUpdates(bool waitOnResponse) { }
			public bool IsAvailable { get; set; } = true;
			public void ShowNotificationMessage(string sender, string title, string message, SoftwareNotificationType type, string action, string softwareId = null) { }
			public bool SendNotifications { get; set; }
			public void AppNotificationResponse(ToastArguments args) { }
			public event PropertyChangedEventHandler PropertyChanged;
		}

		private string Manifest(Guid componentId)
		{
			var manifest = Path.Combine(_dir, "package.json");
			File.WriteAllText(manifest, "[{\"groupName\":\"Viewer suite\",\"skipComponentsFoundCheck\":false,\"components\":[{\"componentName\":\"Viewer\",\"componentId\":\"" + componentId + "\",\"updateOnly\":false}]}]");
			return manifest;
		}

		[Fact]
		public void PackageWhoseGroupIsNotOnThisMachineInstallsNothing()
		{
			var componentId = Guid.NewGuid();
			var provider = new Provider();
			provider.Software.Add(new SoftwareModel(null) { ComponentId = componentId, Title = "Viewer", Version = "2.0", State = SoftwareStates.NotInstalled });
			var manifest = Manifest(componentId);
			var statuses = new List<PackageStatusEventArg>();
			var installer = new PackageInstaller(provider, null) { PackageStatusEventHandler = (s, e) => statuses.Add(e) };

			Assert.True(installer.InstallPackageAsync(manifest).Wait(10000));

			var error = statuses.Last();
			Assert.True(error.IsError);
			Assert.Contains("Viewer suite", error.Status);
			Assert.Empty(installer.PackageComponents);
			Assert.Equal(SoftwareStates.NotInstalled, provider.Software[0].State);
		}

		[Fact]
		public void PackagePassedWhileTheAppConnectsWaitsForTheSoftwareList()
		{
			var componentId = Guid.NewGuid();
			var provider = new Provider { IsAvailable = false };
			provider.Software.Add(new SoftwareModel(null) { ComponentId = componentId, Title = "Viewer", Version = "2.0", State = SoftwareStates.Installed });
			var statuses = new List<PackageStatusEventArg>();
			var installer = new PackageInstaller(provider, null) { PackageStatusEventHandler = (s, e) => statuses.Add(e) };

			var install = installer.InstallPackageAsync(Manifest(componentId));
			System.Threading.Thread.Sleep(500);
			provider.IsAvailable = true;

			Assert.True(install.Wait(10000));
			Assert.False(statuses.Last().IsError, statuses.Last().Status);
		}

		private class UiThread : IOnUiThread
		{
			public void Run(Action action) => action();
		}

		private static SoftwarePageViewModel LoadedPage(Provider provider)
		{
			var page = new SoftwarePageViewModel(provider, null, new UiThread(), null);
			page.LoadCommand.Execute(null);
			return page;
		}

		[Fact]
		public void StateChangeKeepsAPendingInstallInTheInstalledTab()
		{
			var provider = new Provider();
			provider.Software.Add(new SoftwareModel(null) { Title = "Viewer", State = SoftwareStates.PendingInstall });
			var page = LoadedPage(provider);

			// What the handler runs for a State update (its closure also names WPF's Application,
			// which Mono lacks).
			typeof(SoftwarePageViewModel).GetMethod("UpdateSoftwareModes", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(page, null);

			Assert.Single(page.ModeFilters.Single(m => m.Mode == SoftwareMode.Installed).Software);
		}

		[Fact]
		public void SearchDetachesTheItemsItReplaces()
		{
			var provider = new Provider();
			var model = new SoftwareModel(null) { Title = "Viewer", State = SoftwareStates.Installed };
			provider.Software.Add(model);
			var page = LoadedPage(provider);

			page.SearchFilter = "viewer";

			// Only the item now listed listens to the model (its handler names WPF, so the model
			// raises nothing here).
			var listeners = (Delegate)typeof(GalaSoft.MvvmLight.ObservableObject).GetField("PropertyChanged", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(model);
			Assert.Single(listeners.GetInvocationList());
		}
	}
}
