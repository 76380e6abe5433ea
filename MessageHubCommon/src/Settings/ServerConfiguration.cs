/*
 * The hub's start settings, kept machine-wide in
 * %ProgramData%\SYDAVIA Imaging\MessageHub\config.ini; each value is saved as soon as it is set.
 */
using System;
using System.IO;
using sydavia.common.Settings;

namespace MessageHubCommon.Settings
{
	public class ServerConfiguration
	{
		private const string Section = "Server";

		public static readonly string ConfigFile = Path.Combine(
			Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
			"SYDAVIA Imaging", "MessageHub", "config.ini");

		private readonly IniSettings _settings = new IniSettings(ConfigFile);

		public string StartUri
		{
			get => _settings.GetSetting(Section, nameof(StartUri), "http://localhost:8080/");
			set => _settings.WriteSetting(Section, nameof(StartUri), value);
		}

		public bool AutoAssignPortOnError
		{
			get => !bool.TryParse(_settings.GetSetting(Section, nameof(AutoAssignPortOnError), "true"), out var r) || r;
			set => _settings.WriteSetting(Section, nameof(AutoAssignPortOnError), value.ToString());
		}

		public string LastStarted
		{
			get => _settings.GetSetting(Section, nameof(LastStarted), null);
			set => _settings.WriteSetting(Section, nameof(LastStarted), value);
		}
	}
}
