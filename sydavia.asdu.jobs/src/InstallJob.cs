/*
 * Launches the installer for a downloaded component by asking the client, through
 * SchedulerHubAgent, to run the file of each run-type install command from the download folder.
 * The reader is used only to look up the download path, the component name and the install
 * commands. When a command's installer file is not on disk, the component is set back to
 * PendingDownload and a DownloadJob is queued instead.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using sydavia.asdu.common;
using sydavia.asdu.common.Enums;
using sydavia.asdu.common.Interfaces;
using sydavia.asdu.common.Properties;
using sydavia.asdu.db.productmatrix.model;
using sydavia.historianclient;
using sydavia.historian.contract;
using Newtonsoft.Json;
using Quartz;
using Resources = sydavia.asdu.common.Properties.Resources;

namespace sydavia.asdu.jobs
{
    public class InstallJob : ASDUJob
    {
        private readonly string _installDir;
        private readonly System.Func<IProductMatrixReader> _readerFactory;
        public InstallJob(ISchedulerConfigurationService config, IASDUSchedulerAgent schedulerAgent, IHistorianPublisher historianPublisher, System.Func<IProductMatrixReader> readerFactory)
            : base(schedulerAgent, historianPublisher)
        {
            // Root folder that the reader's file locations are combined with.
            _installDir = config.DownloadConfiguration.DownloadLocation;
            _readerFactory = readerFactory;
        }

        protected override void OnExecute(IJobExecutionContext context)
        {
            JobDataMap jobDataMap = context.MergedJobDataMap;
            var requestingUserMessage = (jobDataMap.ContainsKey("message"))
                ? JsonConvert.DeserializeObject<MessageHubAgent.MessageParams>(jobDataMap.GetString("message"))
                : null;
            ComponentId = jobDataMap.GetString("componentId");
            Version = jobDataMap.GetString("componentVersion");

            // A componentId that is not a GUID ends the run with nothing sent, queued or logged,
            // though ComponentId and Version have already been set.
            if (!Guid.TryParse(ComponentId, out var id))
            {
                return;
            }

            string fileLocation;
            string componentName;
            IEnumerable<InstallCommandRun> commands;
            using (var reader = _readerFactory())
            {
                fileLocation = reader.GetFileLocation(id, Version);
                // A null name becomes an empty string, so the event's source name is never null.
                componentName = reader.GetComponentName(id, Version) ?? "";
                commands = reader.GetInstallCommands(id, Version).OfType<InstallCommandRun>();
            }

            foreach (var command in commands)
            {
                // Example: a download root of C:\dl and a file location of app\1.0\pkg.zip give
                // C:\dl\app\1.0, and a command file setup.exe then gives C:\dl\app\1.0\setup.exe.
                // A rooted file location replaces the download root in Path.Combine.
                var installerDirectory = new FileInfo(Path.Combine(_installDir, fileLocation)).DirectoryName;
                var installer = Path.Combine(installerDirectory ?? "", command.File);

                if (File.Exists(installer))
                {
                    // Send command to client to run the installer.
                    SchedulerHubAgent.SendRunInstaller(id, Version, installer, command.Command, requestingUserMessage);
                
                    HistorianPublisher?.AddEvent(id,
                        componentName,
                        Environment.MachineName,
                        Version,
                        DateTime.Now,
                        Resources.Category_Install,
                        EventSeverity.Info,
                        Resources.Installation_Title,
                        Resources.InstallJob_OnExecute_Installation_initiated_for +
                        componentName + " " + Version);
                }
                else
                {
                    // A missing installer resets the state to PendingDownload and requeues a
                    // download with the same job data. Any user message is forwarded with it.
                    SchedulerHubAgent.SoftwareStateChanged(ComponentId, Version, SoftwareStates.PendingDownload);
                    // This runs once per command whose file is missing, so two missing installers
                    // queue two DownloadJobs with the same data.
                    SchedulerHubAgent.Scheduler.AddJob<DownloadJob>(context.MergedJobDataMap.ToDictionary(i => i.Key, i => i.Value));
                }
            }
        }
    }
}
