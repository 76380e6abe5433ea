/*
 * Manages a per-product app-data folder whose root comes from a 32-bit registry value. It reads
 * two JSON configs from that folder, creates a schedule file there once, and copies the folder to
 * and from an archive through IArchiveService. Local paths are rebuilt from
 * SydaviaConnectAppDataRoot on each access, so assigning that property redirects every later call.
 * Config reads return an empty IotAppDataConfig on failure, while RegisterWithIot logs and
 * rethrows.
 */
using System;
using System.IO;
using sydavia.asdu.common.Interfaces;
using log4net;
using Microsoft.Win32;
using MessageHubCommon;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using Ninject;

namespace sydavia.asdu.common
{
    public class IotConfigurationManager : IIotConfiguration
    {
        private readonly IArchiveService _archiveService;

        public string ConfigFilename { get; } = "config.json";

        public string GlobalConfigFilename { get; } = "defaultConfig.json";

        public string ScheduleFilename { get; } = "schedule.json";

        /// <summary>
        /// Property injection; until it is set, Log is null and every log call here is skipped.
        /// </summary>
        [Inject]
        public Func<string, ILogger> LoggerFactory { get; set; }

        /// <summary>
        /// Asks the factory for a new logger, named after the runtime type, on every access.
        /// </summary>
        protected ILogger Log => LoggerFactory?.Invoke(GetType().Name);

        public string SydaviaConnectAppDataRoot { get; set; } = GetSydaviaConnectAppDataRootFolder();

        public string DxcProductId { get; } = ASDUConstants.SydaviaConnectProductId;

        public IotConfigurationManager(IArchiveService archiveService)
        {
            _archiveService = archiveService;
        }

        /// <summary>
        /// Reads IotAppDataRoot from the 32-bit view of HKLM. A missing key, a missing value or any
        /// exception yields an empty string, while a value that is not a string yields null through
        /// the as cast.
        /// </summary>
        private static String GetSydaviaConnectAppDataRootFolder()
        {
            try
            {
                using (RegistryKey baseKey =
                       RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                {
                    using (RegistryKey softwaredexis = baseKey.OpenSubKey(@"Software\SYDAVIA Imaging\SYDAVIA Connect"))
                    {
                        if (softwaredexis != null)
                        {
                               return softwaredexis.GetValue("IotAppDataRoot", "") as String;
                        }
                    }
                }
            }
            catch
            {
                // ignored, App is not installed...
            }

            return String.Empty;
        }

        /// <summary>
        /// With an empty root this is just the product id, a path relative to the current
        /// directory.
        /// </summary>
        public string DsmAppDataLocalPath => Path.Combine(SydaviaConnectAppDataRoot,DxcProductId);

        public string DsmAppDataArchiveRelativePath => Path.Combine("AppData", DxcProductId);

        public IotAppDataConfig GetPrimaryAppDataConfig()
        {
            return GetAppDataConfig(ConfigFilename);
        }

        public IotAppDataConfig GetSecondaryAppDataConfig()
        {
            return GetAppDataConfig(GlobalConfigFilename);
        }
        private IotAppDataConfig GetAppDataConfig(string configFileName)
        {
            string configFile = Path.Combine(DsmAppDataLocalPath, configFileName);
            IotAppDataConfig config = new IotAppDataConfig();

            try
            {
                // A missing file gives a config with a null ProductMatrix rather than an error.
                if (!File.Exists(configFile))
                {
                    return config;
                }

                using (StreamReader sr = new StreamReader(configFile))
                using (JsonTextReader jr = new JsonTextReader(sr))
                {
                    var serializer = new JsonSerializer();
                    return serializer.Deserialize<IotAppDataConfig>(jr);
                }
            }
            catch (Exception e)
            {
                // Read and parse errors are logged, and the empty config is returned.
                Log?.Error($"Error reading configuration file \"{configFile}\" {e}");
            }

            return config;
        }

        public void RegisterWithIot()
        {
            // Directory.Exists is false for an empty or null root, so a machine without the root
            // folder only logs a warning.
            if (!Directory.Exists(SydaviaConnectAppDataRoot))
            {
                Log?.Warn("SYDAVIA Connect AppData is not installed - AppData Root Folder not defined.");
                return;
            }

            try
            {
                string schedulePath = Path.Combine(DsmAppDataLocalPath, ScheduleFilename);
                // An existing schedule file is left untouched, so the file is created only once
                // per folder.
                if (File.Exists(schedulePath))
                {
                    return;
                }

                Directory.CreateDirectory(DsmAppDataLocalPath);

                // Serializes to productId, schedule and messageType keys. The get-only MessageType
                // is included, and the null Schedule is kept as a null value.
                JObject serializedScheduleMessage = JObject.FromObject(new IotAppDataSchedule
                {
                    ProductId = DxcProductId,
                    Schedule = null,
                }, JsonSerializer.Create(new JsonSerializerSettings
                {
                    ContractResolver = new CamelCasePropertyNamesContractResolver()
                }));

                File.WriteAllText(schedulePath, serializedScheduleMessage.ToString());
            }
            catch (Exception ex)
            {
                Log?.Error($"{ex}");
                // Rethrown after logging, unlike the config reads, which swallow errors.
                throw;
            }
        }

        public void ArchiveAppDataConfig()
        {
            // Copies the whole local folder, subfolders included, to the archive path built from
            // AppData and the product id.
            _archiveService.PushDirectory(DsmAppDataLocalPath, DsmAppDataArchiveRelativePath,true);
        }

        /// <summary>
        /// Pulls config.json and then defaultConfig.json from the archive over the local copies.
        /// With MultiRepositoryArchiveService a failed pull is only logged, so the second pull
        /// still runs.
        /// </summary>
        public void ReloadAppDataConfig()
        {
            string localConfigFile = Path.Combine(DsmAppDataLocalPath, ConfigFilename);
            string sourceArchiveFile = Path.Combine(DsmAppDataArchiveRelativePath, ConfigFilename);
            _archiveService.PullFile(sourceArchiveFile, localConfigFile);

            localConfigFile = Path.Combine(DsmAppDataLocalPath, GlobalConfigFilename);
            sourceArchiveFile = Path.Combine(DsmAppDataArchiveRelativePath, GlobalConfigFilename);
            _archiveService.PullFile(sourceArchiveFile, localConfigFile);

        }
    }
}
