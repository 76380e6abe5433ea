/*
 * The rules the component list rests on: InstallChecker over a product matrix read by
 * ProductMatrixReader, with file (and file version), INI and registry installation signatures, and
 * the settings it reads from config.ini.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using sydavia.asdu.common;
using sydavia.asdu.common.Enums;
using sydavia.asdu.contract;
using sydavia.asdu.dataservice;
using sydavia.asdu.installation;
using sydavia.common.Settings;
using sydavia.tests;
using Xunit;

namespace SoftwareManager.Tests
{
	public class InstallCheckTests : IDisposable
	{
		private readonly string _savedConfig;

		public InstallCheckTests()
		{
			_savedConfig = File.Exists(ASDUConstants.ASDUConfigFile) ? File.ReadAllText(ASDUConstants.ASDUConfigFile) : null;
			Directory.CreateDirectory(ASDUConstants.ASDURootPath);
			File.WriteAllText(ASDUConstants.ASDUConfigFile, $"[UpdateCheck]\nShowAllProductLines=true\nShowPreReleases=false\n[Downloads]\nDownloadLocation={ProductMatrix.DownloadFolder}\n");
		}

		public void Dispose()
		{
			File.Delete(ASDUConstants.ASDUConfigFile);
			if (_savedConfig != null) File.WriteAllText(ASDUConstants.ASDUConfigFile, _savedConfig);
		}

		[Fact]
		public void InstallCheck_ReadsFileIniAndRegistrySignatures_AndGivesEachComponentItsState()
		{
			ProductMatrix.Write();
			using (var settings = new Settings())
			using (var reader = new ProductMatrixReader(new ReaderWriterLockSlim()))
			{
				var checker = new InstallChecker(settings);
				var components = checker.GetLatestSoftwareComponents(reader).Cast<SoftwareComponent>()
					.Select(c => $"{c.Title} {c.Version} {c.State} {c.UpdatesVersion}".TrimEnd()).OrderBy(s => s);

				// Not listed: Viewer 1.0 (it has an update), Beta (a pre-release), Hidden (its system is absent).
				Assert.Equal(new[]
				{
					$"Checker 1.0 {SoftwareStates.NotInstalled}",
					$"Driver 1.0 {SoftwareStates.Installed}",
					$"Editor 1.0 {SoftwareStates.Downloaded}",
					$"Tool 1.0 {SoftwareStates.Installed}",
					$"Viewer 2.0 {SoftwareStates.UpdatesAvailable} 1.0"
				}, components);
				Assert.Null(reader.GetInstallationSignatures(ProductMatrix.Viewer.ToString(), "9.9"));
			}
		}

		[Fact]
		public void Settings_AreWrittenAfterAHandEditWithAValueThatIsNotANumber()
		{
			using (var settings = new Settings())
			{
				SettingsFile.Edit(ASDUConstants.ASDUConfigFile, ini => ini.WriteSetting("Cleanup", "RepeatInterval", "daily"));
				settings.DownloadConfiguration.AutoExecute = false;
				Assert.Equal("False", new IniSettings(ASDUConstants.ASDUConfigFile).GetSetting("Downloads", "AutoExecute", null));
			}
		}

		private sealed class Settings : IniSchedulerConfigurationService, IDisposable
		{
			public void Dispose() => PreferenceWatcher.Dispose();
		}
	}
}
