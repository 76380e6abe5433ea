/*
 * The hub and the software manager service under Mono, set to one operation mode, with the
 * download folder, the file share and the local repositories of Repositories; and a stand-in for
 * the tray app on the hub that sends the tray app's messages and keeps every message it gets. The
 * settings files it changes are put back as they were.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MessageHubAgent;
using MessageHubAgent.Messaging;
using MessageHubCommon;
using MessageHubCommon.Settings;
using sydavia.asdu.common;
using sydavia.asdu.common.Enums;
using sydavia.asdu.contract.v1;
using sydavia.cloud.common.Configurations;
using sydavia.tests;

namespace Download.Tests
{
	public sealed class TrayApp : MessageAgentBase
	{
		public TrayApp() : base(new SignalRMessageClientFactory(), new AgentConfiguration("download-tests"), new Logger("download-tests"))
		{
			ConnectAsync();
			ProgramProcess.WaitFor(() => Status == AgentStatus.Connected, TimeSpan.FromSeconds(30));
		}

		public override string Name => "download-tests";

		public BlockingCollection<MessageParams> Inbox { get; } = new BlockingCollection<MessageParams>();

		/// <summary>
		/// Handlers of the tray app's own, by message name, that answer a message after it is kept.
		/// </summary>
		public Dictionary<string, Func<MessageParams, HubMessageBase>> Handlers { get; } = new Dictionary<string, Func<MessageParams, HubMessageBase>>();

		protected override Dictionary<string, Func<MessageParams, HubMessageBase>> Messages => null;

		protected override void ReceivedMessage(MessageParams msg)
		{
			Inbox.Add(msg);
			if (Handlers.TryGetValue(msg.MsgBase.Message, out var handler)) handler(msg);
		}

		/// <summary>
		/// The first message of that name that matches, waiting up to the timeout; null if none came.
		/// </summary>
		public T Next<T>(string name, Func<T, bool> match, TimeSpan timeout) where T : HubMessageBase
		{
			var end = DateTime.UtcNow + timeout;
			foreach (var message in Received)
				if (message.MsgBase.Message == name && match(message.GetMessage<T>())) return message.GetMessage<T>();
			while (Inbox.TryTake(out var message, Math.Max(0, (int)(end - DateTime.UtcNow).TotalMilliseconds)))
			{
				Received.Add(message);
				if (message.MsgBase.Message == name && match(message.GetMessage<T>())) return message.GetMessage<T>();
			}
			return null;
		}

		private List<MessageParams> Received { get; } = new List<MessageParams>();
	}

	/// <summary>
	/// The tray app's settings, read from config.ini as the tray app reads them. Its watch on the
	/// file ends when disposed, as the tray app's ends when it closes: one left on reloads the file
	/// at each later edit on this test host's thread pool, and the next fixture's start stalls.
	/// </summary>
	public sealed class TrayAppSettings : IniSchedulerConfigurationService, IDisposable
	{
		public void Dispose() => PreferenceWatcher.Dispose();
	}

	public abstract class SoftwareManager : IDisposable
	{
		private const string ServiceExe = "sydavia.scheduler.servicehost/bin/Debug/sydavia.scheduler.servicehost.exe";
		private readonly Dictionary<string, string> _savedFiles = new Dictionary<string, string>();
		private readonly ProgramProcess _hub;
		public readonly ProgramProcess Service;
		public readonly TrayApp TrayApp;

		protected SoftwareManager(OperationMode mode)
		{
			Repositories = new Repositories();
			foreach (var file in new[] { ASDUConstants.ASDUConfigFile, ServerConfiguration.ConfigFile })
				_savedFiles[file] = File.Exists(file) ? File.ReadAllText(file) : null;
			File.Delete(ServerConfiguration.ConfigFile);
			File.WriteAllText(ASDUConstants.ASDUConfigFile,
				"[Downloads]\nAutoExecute=False\n" +
				$"[RestrictedInternet]\nMode={mode}\nNetworkShare={Repositories.Share}\n" +
				"[ServiceStartup]\nLaunchTrayApplicationOnStart=False\n");

			_hub = ProgramProcess.StartHub();
			TrayApp = new TrayApp();
			Service = new ProgramProcess(ServiceExe);
			// The service asks for an update check when it joins the hub; its answer tells that it runs.
			if (TrayApp.Next<HubMessageBase>("getfullcomponentlistresponse", m => true, TimeSpan.FromSeconds(180)) == null)
				throw new Exception("The service did not start:\n" + Service.Output);
		}

		public Repositories Repositories { get; }

		/// <summary>
		/// Asks for a download the way the tray app does.
		/// </summary>
		public void BeginDownload(Component component)
		{
			TrayApp.SendMessage(new BeginSoftwareActionMsgV1 { ComponentId = component.Id, ComponentVersion = "1.0", ActionType = SoftwareTaskTypes.Download, NextSoftwareState = SoftwareStates.Downloaded });
		}

		public void Dispose()
		{
			TrayApp.Dispose();
			Service.Dispose();
			_hub.Dispose();
			// What the service wrote, for looking into a failure.
			File.WriteAllText(Path.Combine(Repositories.Folder, "service.log"), Service.Output);
			foreach (var saved in _savedFiles)
			{
				File.Delete(saved.Key);
				if (saved.Value != null) File.WriteAllText(saved.Key, saved.Value);
			}
			Repositories.Dispose();
		}
	}

	public sealed class Bellaro40SoftwareManager : SoftwareManager
	{
		public Bellaro40SoftwareManager() : base(OperationMode.Bellaro40) { }
	}

	public sealed class Envision40SoftwareManager : SoftwareManager
	{
		public Envision40SoftwareManager() : base(OperationMode.Envision40) { }
	}
}
