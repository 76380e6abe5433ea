/*
 * The rules the archive and IoT registration jobs rest on, through the service's classes on temp
 * folders: a push skips .part files and a target that already holds the same hash; the schedule is
 * written once, and not at all (with a warning) while the registry names no app-data folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MessageHubCommon;
using Microsoft.Win32;
using sydavia.asdu.common;
using sydavia.asdu.common.Security;
using sydavia.cloud.common;
using sydavia.cloud.common.Configurations;
using sydavia.filesystem.serviceprovider;
using Xunit;

namespace ScheduledJobs.Tests
{
	public class ArchiveAndIotRulesTests : IDisposable
	{
		private readonly string _folder = Path.Combine(Path.GetTempPath(), "scheduledjobs-rules");

		public ArchiveAndIotRulesTests()
		{
			if (Directory.Exists(_folder)) Directory.Delete(_folder, true);
			Directory.CreateDirectory(Path.Combine(_folder, "share"));
		}

		public void Dispose() => Directory.Delete(_folder, true);

		[Fact]
		public void Push_SkipsPartFiles_AndATargetHoldingTheSameHash()
		{
			var share = Path.Combine(_folder, "share");
			var archive = new MultiRepositoryArchiveService(new FileValidationTools(),
				new IPushRepository[] { new SystemIoRepository(new DownloadConfiguration { NetworkShare = share }) }, new IPullRepository[0])
			{
				LoggerFactory = name => new Logger(name)
			};
			var media = Path.Combine(_folder, "setup.exe");
			File.WriteAllText(media, "media");
			File.WriteAllText(media + ".part", "partial");

			archive.PushFile(media + ".part", "setup.exe.part");
			archive.PushFile(media, "setup.exe");
			Assert.False(File.Exists(Path.Combine(share, "setup.exe.part")));
			Assert.Equal("media", File.ReadAllText(Path.Combine(share, "setup.exe")));

			// The share's .hash says it holds this file already, so it is left as it is.
			File.WriteAllText(Path.Combine(share, "setup.exe"), "kept");
			archive.PushFile(media, "setup.exe");
			Assert.Equal("kept", File.ReadAllText(Path.Combine(share, "setup.exe")));
		}

		[Fact]
		public void Registration_WritesTheScheduleOnce_AndNothingWithoutTheRegistryValue()
		{
			var warnings = new List<string>();
			using (var key = Registry.LocalMachine.CreateSubKey(@"Software\SYDAVIA Imaging\SYDAVIA Connect"))
			{
				var saved = key.GetValue("IotAppDataRoot");
				key.DeleteValue("IotAppDataRoot", false);
				try
				{
					var unregistered = new IotConfigurationManager(null) { LoggerFactory = name => new WarningLog(warnings) };
					unregistered.RegisterWithIot();
					Assert.Equal("", unregistered.SydaviaConnectAppDataRoot);
					Assert.Single(warnings);
				}
				finally
				{
					if (saved != null) key.SetValue("IotAppDataRoot", saved);
				}
			}

			var registered = new IotConfigurationManager(null) { SydaviaConnectAppDataRoot = _folder };
			var schedule = Path.Combine(_folder, ASDUConstants.SydaviaConnectProductId, "schedule.json");
			registered.RegisterWithIot();
			Assert.Contains(ASDUConstants.SydaviaConnectProductId, File.ReadAllText(schedule));
			File.WriteAllText(schedule, "kept");
			registered.RegisterWithIot();
			Assert.Equal("kept", File.ReadAllText(schedule));
		}

		private sealed class WarningLog : ILogger
		{
			private readonly List<string> _warnings;

			public WarningLog(List<string> warnings) => _warnings = warnings;

			public void Debug(string message) { }

			public void Info(string message) { }

			public void Warn(string message) => _warnings.Add(message);

			public void Error(string message) { }
		}
	}
}
