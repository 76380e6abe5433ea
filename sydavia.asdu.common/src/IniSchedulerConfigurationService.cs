/*
 * Keeps five job configurations in step with the shared config.ini in both directions. On
 * construction it loads every section, writes a full file when none existed, and only then
 * subscribes to the configurations' PropertyChanged events, so the initial load never triggers
 * writes. After that, each property change rewrites that configuration's sections and remembers
 * the resulting file text. A FileSystemWatcher reloads everything when the file changes on disk,
 * unless the new text is this service's own last write. A lock on Settings serialises writes and
 * reloads, and the _reading flag stops values assigned during a reload from being written back.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using sydavia.asdu.common.Interfaces;
using sydavia.cloud.common.Configurations;
using sydavia.common.Settings;
using sydavia.scheduler.common;

namespace sydavia.asdu.common
{
    public class IniSchedulerConfigurationService : ISchedulerConfigurationService
    {
        #region Constants
        /// <summary>
        /// Section names in config.ini; UpdateCheck also holds the two product-line flags of
        /// InstallCheckConfiguration.
        /// </summary>
        protected const string UpdateCheckSection = "UpdateCheck";
        protected const string DownloadSection = "Downloads";   
        protected const string RestrictedInternet = "RestrictedInternet";
        protected const string CleanupSection = "Cleanup";
        protected const string UnattendedInstallScheduleSection = "AutoInstall";

        #endregion Constants
        #region Fields

		protected readonly IniSettings Settings;
		protected FileSystemWatcher PreferenceWatcher;
        /// <summary>
        /// The flags are set and cleared under a lock on Settings, which reloads and writes take,
        /// while watcher events arrive on a thread-pool thread; _written is the file as this
        /// service last wrote it.
        /// </summary>
        private bool _writing;
        private bool _reading;
        private string _written;
        #endregion Fields

        /// <summary>
        /// Invoked at the end of every ReadConfigurations; during construction it is still unset,
        /// so only reloads after a file change reach it.
        /// </summary>
        public EventHandler UpdatesReadHandler { get; set; }

        public bool LaunchTrayApplicationOnStart
        {
            get
            {
                // A missing key yields the default "true", and an unparseable value also returns
                // true.
                if (!bool.TryParse(Settings.GetSetting("ServiceStartup", "LaunchTrayApplicationOnStart", "true"), out bool r)) return true;
                return r;
            }
        }

        private void ReadInstallCheckConfiguration(InstallCheckConfiguration config)
        {
            // Convert.ToBoolean accepts only true or false, case-insensitive and trimmed. Anything
            // else throws FormatException, which escapes from the constructor but is caught and
            // logged during a watcher reload.
            var showAllLines = Settings.GetSetting(UpdateCheckSection,"ShowAllProductLines", "true");
            var showPreReleases = Settings.GetSetting(UpdateCheckSection, "ShowPreReleases", "false");

            config.ShowAllProductLines = Convert.ToBoolean(showAllLines);
            config.ShowPreReleases = Convert.ToBoolean(showPreReleases);

            GetBaseSettings(UpdateCheckSection, config);
        }

        public ASDUDownloadConfiguration UpdateCheckConfiguration { get; } = new ASDUDownloadConfiguration();

        public ASDUDownloadConfiguration DownloadConfiguration { get; } = new ASDUDownloadConfiguration();

        public JobConfiguration CleanupConfiguration { get; } = new JobConfiguration();

        public InstallCheckConfiguration InstallCheckConfiguration { get; } = new InstallCheckConfiguration();

        public UnattendedInstallSchedulerConfiguration UnattendedInstallSchedulerConfiguration { get; } = new UnattendedInstallSchedulerConfiguration();


        public IniSchedulerConfigurationService()
        {
			Settings = new IniSettings(ASDUConstants.ASDUConfigFile);
			// Captured before ReadConfigurations, which can itself write day defaults and
			// -initialized keys, so a first run still counts as new and gets every section
			// written.
			bool isNew = !File.Exists(ASDUConstants.ASDUConfigFile);
            ReadConfigurations();
            if (isNew)
            {
                WriteAllSettings();
            }

            // Watches only LastWrite on the single config.ini in its folder; Changed events arrive
            // on a thread-pool thread.
            PreferenceWatcher = new FileSystemWatcher
            {
				Path = Path.GetDirectoryName(ASDUConstants.ASDUConfigFile),
				Filter = Path.GetFileName(ASDUConstants.ASDUConfigFile),
                NotifyFilter = NotifyFilters.LastWrite
            };

            PreferenceWatcher.Changed += PreferenceWatcherOnChanged;
            PreferenceWatcher.EnableRaisingEvents = true;

            // Subscribed after the initial read and write, so neither of them triggers the write
            // handlers.
            CleanupConfiguration.PropertyChanged += CleanupConfigurationOnPropertyChanged;
            UpdateCheckConfiguration.PropertyChanged += UpdateCheckConfigurationOnPropertyChanged;
            // InstallCheckConfiguration shares the UpdateCheck handler because its flags are
            // written into the UpdateCheck section.
            InstallCheckConfiguration.PropertyChanged += UpdateCheckConfigurationOnPropertyChanged;
            DownloadConfiguration.PropertyChanged += DownloadConfigurationOnPropertyChanged;
            UnattendedInstallSchedulerConfiguration.PropertyChanged += UnattendedInstallScheduleOnPropertyChanged;
        }

        /// <summary>
        /// Writes each section from the in-memory objects. The install-check flags go out with
        /// UpdateCheck, and none of these writes Mode, NetworkShare or the cloud values.
        /// </summary>
        private void WriteAllSettings()
        {
            WriteUpdateCheckConfiguration();
            WriteDownloadConfiguration();
            WriteCleanupConfiguration();
            WriteUnattendedInstallScheduleConfiguration();
        }

        protected virtual void PreferenceWatcherOnChanged(object sender, FileSystemEventArgs e)
        {
            lock (Settings)
            {
                try
                {
                    // Ignores the change events raised by this service's own writes, which arrive
                    // after the write.
                    if (_writing || File.ReadAllText(ASDUConstants.ASDUConfigFile) == _written)
                    {
                        return;
                    }

                    // Set before reading so the PropertyChanged handlers return without writing
                    // the values being loaded. They run on this same thread and enter the
                    // reentrant lock.
                    _reading = true;
                    ReadConfigurations();
                }
                catch (Exception exception)
                {
                    // A value that does not parse, or a file read mid-write, ends this reload only.
                    Console.WriteLine(exception);
                }
                finally
                {
                    _reading = false;
                }
            }
        }

        private void ReadUpdateCheckConfiguration(ASDUDownloadConfiguration config)
        {
            // The update-check and download configurations both read the Downloads section's
            // DownloadLocation key and the RestrictedInternet section, so they get the same values
            // there.
            GetDownloadsPath(config);
            GetRestrictedInternet(config);
            GetCloudCredentials(config);
            
            GetBaseSettings(UpdateCheckSection, config);
        }

        private void ReadDownloadConfiguration(ASDUDownloadConfiguration config)
        {
            GetDownloadsPath(config);
            GetRestrictedInternet(config);
            GetCloudCredentials(config);

            GetBaseSettings(DownloadSection, config);
        }

        private void GetRestrictedInternet(ASDUDownloadConfiguration config)
        {
            config.NetworkShare = Settings.GetSetting(RestrictedInternet, "NetworkShare", null);
            config.Mode = OperationMode.Bellaro40;
            // A missing or invalid Mode falls back to Bellaro40.
            if (Enum.TryParse(Settings.GetSetting(RestrictedInternet, "Mode", OperationMode.Bellaro40.ToString()),out OperationMode mode))
            {
                config.Mode = mode;
            }
        }

        private void GetDownloadsPath(ASDUDownloadConfiguration config)
        {
            config.DownloadLocation = Settings.GetSetting(DownloadSection,"DownloadLocation", ASDUConstants.ASDUDownloadPath);
        }

        /// <summary>
        /// These cloud values are set in code on every read and never come from or go to the ini
        /// file.
        /// </summary>
        private static void GetCloudCredentials(ASDUDownloadConfiguration config)
        {
            config.RemoteFileBaseDir = "JalroTra/OwlPost/";
            config.CredentialsFile = Path.Combine(ASDUConstants.ASDURootPath, @".aws\profile");
            config.CredentialsName = "jalrotra_jallador_asdu_profile";
            config.CloudAddress = "quavevik-zallelin-ksm";
        }

        private void ReadCleanupConfiguration(JobConfiguration config)
        {
            GetBaseSettings(CleanupSection, config);
        }

        private void GetBaseSettings(string section, JobConfiguration config)
        {
            // Defaults when a key is absent are 0 retries, interval 24, Repeats -1, start time
            // zero and AutoExecute true; Convert.ToInt32 accepts the leading space in the Repeats
            // default. A StartTime that TimeSpan.TryParse rejects leaves startTime at
            // TimeSpan.Zero.
            string numberOfRetries = Settings.GetSetting(section, "NumberOfRetries", "0");
            string repeatInterval= Settings.GetSetting(section,"RepeatInterval","24");
            string repeats= Settings.GetSetting(section,"Repeats"," -1");
            TimeSpan.TryParse(Settings.GetSetting(section,"StartTime","0"),out TimeSpan startTime);
            string autoExecute= Settings.GetSetting(section,"AutoExecute","true");

            // Convert.ToInt32 throws FormatException or OverflowException on a bad or out-of-range
            // number, and the fields assigned after it keep their previous values.
            config.NumberOfRetries = Convert.ToInt32(numberOfRetries);
            config.RepeatInterval = Convert.ToInt32(repeatInterval);
            config.Repeats = Convert.ToInt32(repeats);
            config.StartTime = startTime;
            config.AutoExecute = Convert.ToBoolean(autoExecute);
        }

        /// <summary>
        /// Mirror of GetBaseSettings. StartTime is written in TimeSpan's default format, such as
        /// 01:30:00, which GetBaseSettings parses back.
        /// </summary>
        protected void WriteBaseSettings(string section, JobConfiguration config)
        {
            Settings.WriteSetting(section, "NumberOfRetries", config.NumberOfRetries.ToString());
            Settings.WriteSetting(section, "RepeatInterval", config.RepeatInterval.ToString());
            Settings.WriteSetting(section, "Repeats", config.Repeats.ToString());
            Settings.WriteSetting(section,"StartTime",config.StartTime.ToString());
            Settings.WriteSetting(section,"AutoExecute",config.AutoExecute.ToString());
        }

        /// <summary>
        /// A throwing read stops the rest, leaving later configurations at their previous values
        /// and skipping UpdatesReadHandler.
        /// </summary>
        protected void ReadConfigurations()
        {
            ReadUpdateCheckConfiguration(UpdateCheckConfiguration);
            ReadDownloadConfiguration(DownloadConfiguration);
            ReadInstallCheckConfiguration(InstallCheckConfiguration);
            ReadCleanupConfiguration(CleanupConfiguration);
            ReadUnattendedInstallScheduleConfiguration(UnattendedInstallSchedulerConfiguration);

            UpdatesReadHandler?.Invoke(this, null);
        }

        private void UnattendedInstallScheduleOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            lock (Settings)
            {
                // Property changes made by a reload return here, so loaded values are not written
                // back.
                if (_reading) return;
                _writing = true;
                WriteUnattendedInstallScheduleConfiguration();
                // Rereads the whole file after writing; the watcher compares against this text to
                // drop the change events this write causes.
                _written = File.ReadAllText(ASDUConstants.ASDUConfigFile);
                _writing = false;
            }
        }

        /// <summary>
        /// Same pattern as the unattended-install handler, rewriting only the Downloads section.
        /// </summary>
        private void DownloadConfigurationOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            lock (Settings)
            {
                if (_reading) return;
                _writing = true;
                WriteDownloadConfiguration();
                _written = File.ReadAllText(ASDUConstants.ASDUConfigFile);
                _writing = false;
            }
        }

        private void CleanupConfigurationOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            lock (Settings)
            {
                if (_reading) return;
                _writing = true;
                WriteCleanupConfiguration();
                _written = File.ReadAllText(ASDUConstants.ASDUConfigFile);
                _writing = false;
            }
        }

        private void UpdateCheckConfigurationOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            lock (Settings)
            {
                if (_reading) return;
                _writing = true;
                WriteUpdateCheckConfiguration();
                _written = File.ReadAllText(ASDUConstants.ASDUConfigFile);
                _writing = false;
            }
        }

        private void WriteUpdateCheckConfiguration()
        {
            WriteBaseSettings(UpdateCheckSection, UpdateCheckConfiguration);
            // The product-line flags come from InstallCheckConfiguration, the object
            // ReadInstallCheckConfiguration fills, not from UpdateCheckConfiguration.
            Settings.WriteSetting(UpdateCheckSection, "ShowAllProductLines", InstallCheckConfiguration.ShowAllProductLines.ToString());
            Settings.WriteSetting(UpdateCheckSection, "ShowPreReleases", InstallCheckConfiguration.ShowPreReleases.ToString());
        }

        private void WriteDownloadConfiguration()
        {
            WriteBaseSettings(DownloadSection, DownloadConfiguration);
            // Only DownloadLocation is written beyond the base settings.
            Settings.WriteSetting(DownloadSection,"DownloadLocation", DownloadConfiguration.DownloadLocation);
        }

        private void WriteCleanupConfiguration()
        {
            WriteBaseSettings(CleanupSection, CleanupConfiguration);
        }

        private void ReadUnattendedInstallScheduleConfiguration(UnattendedInstallSchedulerConfiguration config)
        {
            GetBaseSettings(UnattendedInstallScheduleSection, config);

            // Day keys are the DayOfWeek names, Sunday through Saturday. They are matched by
            // reflection to same-named properties on the config, and a day with no such property
            // is skipped.
            foreach (string day in Enum.GetNames(typeof(DayOfWeek)))
            {
                string value = Settings.GetSetting(UnattendedInstallScheduleSection, day, GetDefaultValueForDay(day));
                PropertyInfo dayProperty = config.GetType().GetProperty(day);

                // A value TimeSpan.TryParse rejects, including an absent key after the first run,
                // passes null to the day's property.
                if (TimeSpan.TryParse(value, out TimeSpan time))
                {
                    dayProperty?.SetValue(config, time, null);
                }
                else
                {
                    dayProperty?.SetValue(config, null, null);
                }
            }
        }

        /// <summary>
        /// Supplies a default only the first time a day is read: it marks the day's -initialized
        /// key true in the file, writes that day's default time and returns it. Later calls return
        /// null, so a day whose key is later removed stays empty instead of reverting. Example: the
        /// first read of Monday writes Monday-initialized=true and Monday=20:00:00 and returns
        /// "20:00:00"; the next read returns null, but the Monday key now exists.
        /// </summary>
        private string GetDefaultValueForDay(string day)
        {
            string initializedKey = day + "-initialized";
            if (Settings.GetSetting(UnattendedInstallScheduleSection, initializedKey, "false") == "true")
            {
                return null;
            }

            // Marked before the default is computed, so even a name that fails to parse is never
            // retried.
            Settings.WriteSetting(UnattendedInstallScheduleSection, initializedKey, "true");

            if (!Enum.TryParse(day, out DayOfWeek dayOfWeek))
            {
                return null;
            }

            string defaultValue;
            switch (dayOfWeek)
            {
                case DayOfWeek.Sunday:
                    // Weekends default to 01:00:00 and weekdays to 20:00:00, as TimeSpan.ToString
                    // formats them.
                    defaultValue = TimeSpan.FromHours(1).ToString();
                    break;
                case DayOfWeek.Monday:
                case DayOfWeek.Tuesday:
                case DayOfWeek.Wednesday:
                case DayOfWeek.Thursday:
                case DayOfWeek.Friday:
                    defaultValue = TimeSpan.FromHours(20).ToString();
                    break;
                case DayOfWeek.Saturday:
                    defaultValue = TimeSpan.FromHours(1).ToString();
                    break;
                // Unreachable for DayOfWeek names, since each one matches a case above.
                default:
                    defaultValue = null;
                    break;
            }

            Settings.WriteSetting(UnattendedInstallScheduleSection, day, defaultValue);
            return defaultValue;
        }

        /// <summary>
        /// Writes every day key; a missing property or a null value passes null to WriteSetting.
        /// </summary>
        private void WriteUnattendedInstallScheduleConfiguration()
        {
            WriteBaseSettings(UnattendedInstallScheduleSection, UnattendedInstallSchedulerConfiguration);

            foreach (string day in Enum.GetNames(typeof(DayOfWeek)))
            {
                PropertyInfo dayProperty = UnattendedInstallSchedulerConfiguration.GetType().GetProperty(day);
                Settings.WriteSetting(UnattendedInstallScheduleSection, day, dayProperty?.GetValue(UnattendedInstallSchedulerConfiguration)?.ToString());
            }
        }
    }
}
