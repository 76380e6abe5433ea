using System;
using System.IO;
using System.IO.Compression;
using sydavia.asdu.common;
using sydavia.asdu.common.Enums;
using sydavia.asdu.common.Interfaces;
using sydavia.asdu.common.Properties;
using sydavia.asdu.installation;
using sydavia.cloud.common;
using sydavia.cloud.common.Enum;
using sydavia.historian.contract;
using sydavia.historianclient;
using sydavia.scheduler.common;
using Quartz;

namespace sydavia.asdu.jobs
{
    /// <summary>
    /// An asdu job that is used to perform downloads.
    /// </summary>
    [DisallowConcurrentExecution]
    public partial class DownloadJob : ASDUJob
    {
        /// <summary>
        /// Provides downloads service
        /// </summary>
        private readonly IDownloader _downloader;

        /// <summary>
        /// The root directory for installations.
        /// </summary>
        private readonly string _installersRootDirectory;

        /// <summary>
        /// A factory to produce readers
        /// </summary>
        private readonly Func<IProductMatrixReader> _readerFactory;

        /// <summary>
        /// The name of the component (not relative path).
        /// </summary>
        private string ComponentName { get; set; }

        /// <summary>
        /// Flag if the job is cancelled.
        /// </summary>
        private bool _isCancelled;

        /// <summary>
        /// Constructor.  Note that the application instantiates with defaults and then waits for actions to be called/given by other parts of the system.
        /// </summary>       
        /// <param name="downloader">Provides access to the service used to download and get status of software</param>
        /// <param name="config">The service gets status information from.</param>
        /// <param name="schedulerAgent">The scheduler agent.</param>
        /// <param name="historianPublisher">The historian publisher.</param>
        /// <param name="readerFactory">Factory to create product matrix readers.</param>
        public DownloadJob(IDownloader downloader, ISchedulerConfigurationService config,
            IASDUSchedulerAgent schedulerAgent, IHistorianPublisher historianPublisher,Func<IProductMatrixReader> readerFactory)
            : base(schedulerAgent, historianPublisher)
        {
            _installersRootDirectory = config.DownloadConfiguration.DownloadLocation;
            _downloader = downloader;
            _readerFactory = readerFactory;
            _isCancelled = false;
        }

        /// <summary>
        /// A handler for messages sent to the download node.  This handler would be invoked in the event that a cancel was requested on the component.
        /// </summary>
        private void SchedulerHubAgentOnMessageReceived(object sender, ReceivedMsgEventArgs args)
        {    
            // Messages are matched by action id, so a cancel meant for another download does not
            // stop this one.
            if (args.ActionId==null||!args.ActionId.Equals(ActionId))
            {
                return;
            }
            if (args.Message=="cancelsoftwareaction")
            {
                Cancel();
            }
        }

        /// <summary>
        /// Does the actual execution of the job
        /// </summary>
        /// <param name="context">The context within which the job was executed.  Typically this has all the information in it needed about the parent job.</param>
        protected override void OnExecute(IJobExecutionContext context)
        {
            try
            {
                // Subscribing first allows a cancel to arrive during the whole run; the finally
                // block always removes the handler, so the agent does not keep a reference to this
                // job.
                SchedulerHubAgent.MessageReceived+=SchedulerHubAgentOnMessageReceived;
                Log?.Info("Starting download job");
                JobId=context.JobDetail.Key.Name;

                var jobData = context.MergedJobDataMap;
                ComponentId=jobData.GetString("componentId");
                Version=jobData.GetString("componentVersion");
                ActionId=jobData.GetString("actionId");

                string relativePath;
                using (var reader = _readerFactory())
                {
                    relativePath =reader.GetFileLocation(ComponentId, Version);
                    ComponentName=reader.GetComponentName(ComponentId, Version);
                }

                // On failure, Error has already reported the problem, so extraction, notification
                // and archiving are skipped.
                if (!DownloadFile(relativePath))
                {
                    return;
                }

                // The steps run in this order: the media is extracted, then the user is told it
                // can be installed, then it is archived.
                ExtractArchive(relativePath);
                SendNotifications(jobData);
                ScheduleOfflineArchiveJob();
            }
            finally
            {
                SchedulerHubAgent.MessageReceived-=SchedulerHubAgentOnMessageReceived;
                Log?.Info("Completed download job");
            }

        }

        /// <summary>
        /// A call back used to give progress updates on the job.
        /// </summary>
        /// <param name="sender">The object that raised the event.</param>
        /// <param name="args">Notification about the progress</param>
        private void JobStatusEventHandler(object sender, CloudStatusEventArgs args)
        {
            Log.Info(args.Details);
            // Reports of 100 percent are not forwarded; only values below that reach the agent as
            // progress.
            if (args.PercentComplete<100) //the server sets things to complete when archive and whatnot already occurred typically.  100% complete occurs in edge to centralized repo case.
            {
                SchedulerHubAgent.Progress(JobId,Version,ComponentId,args.PercentComplete);
            }
        }

        /// <summary>
        /// Schedules an off line archive job to happen graceful evaluation so the UI can be updated and messages sent
        /// </summary>
        private void ScheduleOfflineArchiveJob()
        {
            var archiveJobParamDictionary = GetBaseJobParams();
            // A zero delay runs the archive as its own job straight away, without holding up this
            // one.
            SchedulerHubAgent.Scheduler.AddJob<CentralizedRepositoryArchiveJob>(archiveJobParamDictionary, TimeSpan.Zero);
        }

        /// <summary>
        /// Sends the download notification for the component.
        /// </summary>
        private void SendDownloadedNotification()
        {
            var notificationAsDict = GetBaseJobParams();
            notificationAsDict["type"]=SoftwareNotificationType.Information.ToString();
            // Called from SendNotifications, in the other half of this partial class.
            notificationAsDict["notification"]=string.Format(Resources.DownloadJob_Execute__downloaded_successfully___Click_to_begin_installation_0component_1version, ComponentName, Version);
            notificationAsDict["title"]=Resources.DownloadJob_Execute_Download;
            notificationAsDict["nexttask"]=SoftwareTaskTypes.Install.ToString();
            SchedulerHubAgent.Scheduler.AddJob<NotifyJob>(notificationAsDict, TimeSpan.Zero);
        }

        /// <summary>
        /// Extracts the iso or archive file that was downloaded.
        /// </summary>
        /// <param name="relativePath">The path of the archive or iso relative to the installers root directory.</param>
        private void ExtractArchive(string relativePath)
        {
            var file = new FileInfo(Path.Combine(_installersRootDirectory, relativePath));
            var ext = Path.GetExtension(file.Name);

            // Contains is used, not equality, so any extension with "iso" or "zip" in it matches;
            // other file types are left as downloaded.
            if (ext.ToLower().Contains("iso"))
            {
                Log?.Info("Extracting ISO... file: " + file.FullName +" dir:"+file.DirectoryName);
                IsoExtractor.ExtractIso(file.FullName, file.DirectoryName);
                Log?.Info("Extracting ISO complete! file: " + file.FullName + " dir:" + file.DirectoryName);
            }
            else if (ext.ToLower().Contains("zip"))
            {
                Log?.Info("UnZip... file: " + file.FullName + " dir:" + file.DirectoryName);
                // ExtractToDirectory throws if a target file already exists, so the files that an
                // earlier extraction left in the folder are deleted first (as the ISO overwrites).
                using (var archive = ZipFile.OpenRead(file.FullName))
                {
                    foreach (var entry in archive.Entries)
                    {
                        var target = Path.GetFullPath(Path.Combine(file.DirectoryName, entry.FullName));
                        if (target.StartsWith(file.DirectoryName + Path.DirectorySeparatorChar) && File.Exists(target))
                        {
                            File.Delete(target);
                        }
                    }
                }
                ZipFile.ExtractToDirectory(file.FullName,file.DirectoryName);
                Log?.Info("UnZip complete! file: " + file.FullName + " dir:" + file.DirectoryName);
            }
        }

        /// <summary>
        /// Downloads the specified file
        /// </summary>
        /// <param name="relativePath">The relative path of the file</param>
        private bool DownloadFile(string relativePath)
        {
            CloudErrorEventArgs errorArgs = null;
            // Only the last error raised during the download is kept, and it is reported once the
            // download ends.
            EventHandler<CloudErrorEventArgs> errorHandler = (sender, args) =>
            {
                Log?.Error("Intermediate error: " + args.Error+", innerError: "+args.InnerError);
                errorArgs=args;
            };
            Log?.Info("Downloading:  " + ComponentId + "|" + Version + "|" + relativePath);

            try
            {
                _downloader.Error+=errorHandler;
                _downloader.StatusUpdate+=JobStatusEventHandler;
                var downloadResult =_downloader.Download(relativePath);
                // Media that already existed counts as success, so extraction and notification
                // still run.
                if (downloadResult == RepositoryOperationResult.Success||downloadResult==RepositoryOperationResult.Skipped)
                {
                    return true;
                }               
            }
            finally
            {
                // The handlers are removed even when Download throws; the downloader is shared, so
                // leftover handlers would point at a finished job.
                _downloader.Error-=errorHandler;
                _downloader.StatusUpdate-=JobStatusEventHandler;
            }

            // errorArgs may be null when no Error event was raised, and then null messages are
            // reported.
            Error(errorArgs?.Error,errorArgs?.InnerError);
            return false;
        }
      
        /// <summary>
        /// Sends off an error notification to the appropriate service.
        /// </summary>
        /// <param name="errorMessage">The error that occurred.</param>
        /// <param name="innerMessage">The inner error that occurred.</param>
        protected void Error(string errorMessage, string innerMessage)
        {
            // After a cancel, the failed download that follows is not reported as an error.
            if (_isCancelled)
            {
                return;
            }
            Log.Error(errorMessage + " " + innerMessage);
            SchedulerHubAgent.Error(JobId, ComponentId, Version, errorMessage);
            // The constructor Guid(string) throws if ComponentId is not a valid GUID string.
            HistorianPublisher?.AddEvent(new Guid(ComponentId), ComponentName, Environment.MachineName, Version, DateTime.Now, Resources.ASDUJob_Error_ASDU_Error, EventSeverity.Error, Resources.ASDUJob_Error_ASDU_Task_Error, errorMessage + ". " + innerMessage);
            var notificationAsDict = GetBaseJobParams();
            notificationAsDict["type"]=SoftwareNotificationType.Error.ToString();
            notificationAsDict["notification"]=string.Format(Resources.DownloadJob_Execute_download_interrupted_0component_1version, ComponentName, Version);
            notificationAsDict["title"]=Resources.DownloadJob_Execute_Download;
            notificationAsDict["nexttask"]=SoftwareTaskTypes.Download.ToString();
            SchedulerHubAgent.Scheduler.AddJob<NotifyJob>(notificationAsDict, TimeSpan.Zero);
        }

        /// <summary>
        /// Cancels this job.
        /// </summary>
        private void Cancel()
        {
            // The flag is set before the downloader is cancelled, so Error, which runs once the
            // download returns, already sees the cancel.
            _isCancelled = true;
            _downloader.Cancel();
            Log.Info("Canceled..." + ComponentId + "|" + Version);
            HistorianPublisher?.AddEvent(new Guid(ComponentId), ComponentName, Environment.MachineName, Version, DateTime.Now, Resources.Category_Download, EventSeverity.Info, Resources.DownloadJob_Execute_Download_Cancelled, string.Format(Resources.DownloadJob_Execute_download_cancelled_0component_1version, ComponentName, Version));
        }
    }
}
