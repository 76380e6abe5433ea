/*
 * The hub and the software manager service under Mono (file-share mode) with a product matrix of
 * components to install, a signed test installer (a small managed program that writes the file its
 * component's installation signature looks for, with the arguments it was given), [AutoInstall]
 * set to a minute soon after the start, a downloaded new component whose installer is not signed, and a stand-in for the tray app that keeps every message.
 * The settings, product matrix and job store it changes are put back as they were.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MessageHubAgent;
using MessageHubAgent.Messaging;
using MessageHubCommon;
using Microsoft.CSharp;
using Quartz;
using sydavia.asdu.common;
using sydavia.asdu.common.Security;
using sydavia.asdu.db.productmatrix;
using sydavia.asdu.db.productmatrix.model;
using sydavia.tests;
using Signer = Download.Tests.Signer;

namespace Install.Tests
{
	public sealed class TrayApp : MessageAgentBase
	{
		private readonly BlockingCollection<MessageParams> _inbox = new BlockingCollection<MessageParams>();
		private readonly List<MessageParams> _received = new List<MessageParams>();

		public TrayApp() : base(new SignalRMessageClientFactory(), new AgentConfiguration("install-tests"), new Logger("install-tests"))
		{
			ConnectAsync();
			ProgramProcess.WaitFor(() => Status == AgentStatus.Connected, TimeSpan.FromSeconds(30));
		}

		public override string Name => "install-tests";

		protected override Dictionary<string, Func<MessageParams, HubMessageBase>> Messages => null;

		protected override void ReceivedMessage(MessageParams msg) => _inbox.Add(msg);

		/// <summary>
		/// The first message of that name that matches, received before or within the timeout; null if none.
		/// </summary>
		public T Next<T>(string name, Func<T, bool> match, TimeSpan timeout) where T : HubMessageBase
		{
			var end = DateTime.UtcNow + timeout;
			lock (_received)
			{
				foreach (var message in _received)
					if (message.MsgBase.Message == name && match(message.GetMessage<T>())) return message.GetMessage<T>();
				while (_inbox.TryTake(out var message, Math.Max(0, (int)(end - DateTime.UtcNow).TotalMilliseconds)))
				{
					_received.Add(message);
					if (message.MsgBase.Message == name && match(message.GetMessage<T>())) return message.GetMessage<T>();
				}
			}
			return null;
		}
	}

	public sealed class Component
	{
		public Component(int n, string name, bool silent = true)
		{
			Id = new Guid($"5e1d2c3b-4a59-4f68-8e7d-00000000000{n}");
			Name = name;
			Location = name.ToLowerInvariant() + "/setup.exe";
			Marker = Path.Combine(InstallService.Folder, name + ".installed");
			Command = $"\"{Marker}\" /interactive";
			CommandSilent = silent ? $"\"{Marker}\" /silent" : null;
		}

		public Guid Id { get; }
		public string Name { get; }
		public string Location { get; }
		/// <summary>The file the installer writes and the installation signature of version 2.0 (1.0 when new) looks for.</summary>
		public string Marker { get; }
		public string Command { get; }
		public string CommandSilent { get; }
		public string DownloadedFile => Path.Combine(InstallService.Downloads, Location);
	}

	public sealed class InstallService : IDisposable
	{
		private const string ServiceExe = "sydavia.scheduler.servicehost/bin/Debug/sydavia.scheduler.servicehost.exe";
		public static readonly string Folder = Path.Combine(Path.GetTempPath(), "install-tests");
		public static readonly string Downloads = Path.Combine(Folder, "downloads");
		public static readonly string Share = Path.Combine(Folder, "share");
		private static readonly string JobStore = Path.Combine(ASDUConstants.ASDUDataPath, "SchedulerTaskStore-1.4.0.db");
		private static readonly string Matrix = Path.Combine(ASDUConstants.ASDUDataPath, "ProductMatrix.db");

		/// <summary>Updates (1.0 installed, 2.0 in the share) installed unattended in this order; Notes has no silent command.</summary>
		public static readonly Component Viewer = new Component(1, "Viewer");
		public static readonly Component Tool = new Component(2, "Tool");
		public static readonly Component Driver = new Component(3, "Driver");
		public static readonly Component Notes = new Component(4, "Notes", silent: false);
		/// <summary>New components: Editor downloaded, Paint only in the share.</summary>
		public static readonly Component Editor = new Component(5, "Editor", silent: false);
		public static readonly Component Paint = new Component(6, "Paint", silent: false);
		/// <summary>A new component downloaded with an unsigned installer.</summary>
		public static readonly Component Unsigned = new Component(7, "Unsigned");

		private readonly Dictionary<string, byte[]> _savedFiles = new Dictionary<string, byte[]>();
		private readonly Signer _signer;
		private readonly ProgramProcess _hub;
		public readonly ProgramProcess Service;
		public readonly TrayApp TrayApp;

		public InstallService()
		{
			if (Directory.Exists(Folder)) Directory.Delete(Folder, true);
			Directory.CreateDirectory(Share);
			foreach (var file in new[] { ASDUConstants.ASDUConfigFile, JobStore, Matrix, Matrix + "-wal", Matrix + "-shm" })
				_savedFiles[file] = File.Exists(file) ? File.ReadAllBytes(file) : null;
			_signer = new Signer(Folder);
			var unsigned = CompileInstaller();
			var installer = _signer.Sign(unsigned);
			foreach (var component in new[] { Viewer, Tool, Driver, Notes, Paint })
			{
				var file = Path.Combine(Share, component.Location);
				Directory.CreateDirectory(Path.GetDirectoryName(file));
				File.WriteAllBytes(file, installer);
				File.WriteAllText(file + ".hash", new FileValidationTools().ComputeHash(file));
			}
			Directory.CreateDirectory(Path.GetDirectoryName(Editor.DownloadedFile));
			File.WriteAllBytes(Editor.DownloadedFile, installer);
			Directory.CreateDirectory(Path.GetDirectoryName(Unsigned.DownloadedFile));
			File.WriteAllBytes(Unsigned.DownloadedFile, unsigned);
			WriteProductMatrix();

			File.Delete(JobStore);
			// The service is ready within a minute; the unattended install runs the minute after.
			var now = DateTime.Now;
			AutoInstallTime = now.Date.AddHours(now.Hour).AddMinutes(now.Minute + 2);
			File.WriteAllText(ASDUConstants.ASDUConfigFile,
				$"[Downloads]\nAutoExecute=False\nDownloadLocation={Downloads}\n" +
				$"[RestrictedInternet]\nMode=Envision40\nNetworkShare={Share}\n" +
				"[ServiceStartup]\nLaunchTrayApplicationOnStart=False\n" +
				"[AutoInstall]\nAutoExecute=True\n" + string.Concat(Enum.GetNames(typeof(DayOfWeek)).Select(d => $"{d}-initialized=true\n")) +
				$"{AutoInstallTime.DayOfWeek}={AutoInstallTime:HH:mm}:00\n");

			_hub = ProgramProcess.StartHub();
			TrayApp = new TrayApp();
			Service = new ProgramProcess(ServiceExe);
			// The service checks for updates when it joins the hub; its component list tells that it runs.
			Expect<HubMessageBase>("getfullcomponentlistresponse", m => true, TimeSpan.FromSeconds(180));
		}

		public DateTime AutoInstallTime { get; }

		/// <summary>
		/// The first message of that name that matches, waiting up to the timeout; fails with the service's output if none came.
		/// </summary>
		public T Expect<T>(string name, Func<T, bool> match, TimeSpan timeout) where T : HubMessageBase =>
			TrayApp.Next(name, match, timeout) ?? throw new Exception($"No {name} came. Service output:\n{Service.Output}");

		/// <summary>
		/// Stores the job to run now in the service's job store; the service's scheduler runs it.
		/// </summary>
		public void RunNow(IJobDetail job)
		{
			var store = JobStoreScheduler.Open(JobStore);
			store.ScheduleJob(job, TriggerBuilder.Create().StartNow().Build()).Wait();
			store.Shutdown().Wait();
		}

		/// <summary>
		/// A managed program that writes its arguments into the file named by the first one.
		/// </summary>
		private static byte[] CompileInstaller()
		{
			var exe = Path.Combine(Folder, "setup.exe");
			var result = new CSharpCodeProvider().CompileAssemblyFromSource(new CompilerParameters { GenerateExecutable = true, OutputAssembly = exe },
				"class Setup { static void Main(string[] a) { System.IO.File.WriteAllText(a[0], string.Join(\" \", a)); } }");
			if (result.Errors.HasErrors) throw new Exception(string.Join("\n", result.Output.Cast<string>()));
			return File.ReadAllBytes(exe);
		}

		/// <summary>
		/// One present system (its marker file exists) with the updates (1.0 installed, 2.0 not) and the new components.
		/// </summary>
		private static void WriteProductMatrix()
		{
			File.WriteAllText(Path.Combine(Folder, "system.marker"), "");
			var system = new SystemDefinition { Id = Guid.NewGuid(), Name = "Install test system", Description = "present", ComponentVersions = new List<ComponentVersion>(), InstallationSignatures = new List<InstallationSignature>() };
			system.InstallationSignatures.Add(FileSignature(Path.Combine(Folder, "system.marker")));
			var order = 0;
			foreach (var component in new[] { Viewer, Tool, Driver, Notes })
			{
				var definition = new ComponentDefinition { Id = component.Id, Name = component.Name, Type = "Application", Company = "Tests" };
				var installed = Path.Combine(Folder, component.Name + "1.installed");
				File.WriteAllText(installed, "");
				system.ComponentVersions.Add(Version(definition, "1.0", installed, null, 0));
				system.ComponentVersions.Add(Version(definition, "2.0", component.Marker, component, ++order));
			}
			foreach (var component in new[] { Editor, Paint, Unsigned })
				system.ComponentVersions.Add(Version(new ComponentDefinition { Id = component.Id, Name = component.Name, Type = "Application", Company = "Tests" }, "1.0", component.Marker, component, 0));

			Directory.CreateDirectory(ASDUConstants.ASDUDataPath);
			foreach (var file in new[] { Matrix, Matrix + "-wal", Matrix + "-shm" })
				File.Delete(file);
			AppDomain.CurrentDomain.SetData("DataDirectory", ASDUConstants.ASDUDataPath);
			using (var context = new ProductMatrixContext("name=ProductMatrixConnection"))
			{
				context.Database.Initialize(true);
				context.SystemDefinitions.Add(system);
				context.SaveChanges();
			}
		}

		private static InstallationSignatureFile FileSignature(string path) => new InstallationSignatureFile { Id = Guid.NewGuid(), Name = path, Path = path };

		private static ComponentVersion Version(ComponentDefinition definition, string version, string signature, Component installer, int order) =>
			new ComponentVersion
			{
				Component_Id = definition.Id, ComponentDefinition = definition, Version = version, ReleaseStatus = ReleaseStatusEnum.Released, Description = definition.Name + " " + version,
				Location = installer?.Location,
				InstallationSignatures = new List<InstallationSignature> { FileSignature(signature) },
				InstallCommands = installer == null ? new List<InstallCommand>()
					: new List<InstallCommand> { new InstallCommandRun { File = "setup.exe", Command = installer.Command, CommandSilent = installer.CommandSilent, ExecutionOrder = order } },
				ComponentDependencies = new List<ComponentDependency>()
			};

		public void Dispose()
		{
			TrayApp.Dispose();
			Service.Dispose();
			_hub.Dispose();
			foreach (var saved in _savedFiles)
			{
				File.Delete(saved.Key);
				if (saved.Value != null) File.WriteAllBytes(saved.Key, saved.Value);
			}
			_signer.Dispose();
			Directory.Delete(Folder, true);
		}
	}
}
