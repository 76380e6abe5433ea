using System;
using System.IO;
using System.Linq;
using sydavia.asdu.common;
using sydavia.asdu.common.Enums;
using sydavia.asdu.common.Interfaces;
using sydavia.asdu.common.Properties;
using sydavia.historian.contract;
using sydavia.historianclient;
using Quartz;

namespace sydavia.asdu.jobs
{
    /// <summary>
    /// An asdu job that is used to perform cleanup on the installation media.
    /// </summary>
    public class CleanupJob : ASDUJob
    {
        /// <summary>
        /// The download configuration
        /// </summary>
        private readonly ASDUDownloadConfiguration _downloadConfig;

        /// <summary>
        /// Provides information about software installations and software media.
        /// </summary>
        private readonly IInstallChecker _installChecker;

        /// <summary>
        /// Invoked once per run and disposed at the end, so each run gets its own reader.
        /// </summary>
        private readonly Func<IProductMatrixReader> _readerFactory;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="configurationService">Provides access to the settings for this job</param>
        /// <param name="installChecker">Provides information about software installations and software media.</param>
        /// <param name="schedulerAgent">The scheduler agent.</param>
        /// <param name="historianPublisher">The historian publisher.</param>
        /// <param name="readerFactory">Factory to create product matrix readers.</param>
        public CleanupJob(ISchedulerConfigurationService configurationService, 
            IInstallChecker installChecker,
            IASDUSchedulerAgent schedulerAgent, 
            IHistorianPublisher historianPublisher, Func<IProductMatrixReader> readerFactory
            )
            : base(schedulerAgent, historianPublisher)
        {
            _installChecker = installChecker;
            // The configuration is read once, at construction; later changes to the download
            // location are not seen by this instance.
            _downloadConfig = configurationService.DownloadConfiguration;
            _readerFactory = readerFactory;
        }


        /// <summary>
        /// Executes the job in a thread wait context.  The method <see cref="ASDUJob.OnExecute"/> can be overridden to
        /// provide job implementation
        /// </summary>
        /// <param name="context">Provides context to the job.</param>
        protected override void OnExecute(IJobExecutionContext context)
        {
            var cleaned = 0;
            Log?.Info("Starting installation media cleanup job");
            try
            {
                var jobData = context.MergedJobDataMap;
                // Scheduled runs carry no component (Quartz 3's GetString throws for a missing key).
                jobData.TryGetString("componentId", out ComponentId);
                jobData.TryGetString("componentVersion", out Version);
                var downloadLocation = _downloadConfig.DownloadLocation;

                using (var reader=_readerFactory())
                {
                    // The list is materialized because the newer-version lookup below scans it
                    // again for every component.
                    var components=_installChecker.GetAllSoftwareComponents(reader).ToList();
                    foreach (var component in components)
                    {
                        try
                        {
                            Log?.Debug(string.Format("Check component version for cleanup for {0} {1} {2} {3}", component.Title, component.ComponentId, component.Version, component.FileName));
                            // Components with no file name have no media folder to remove, so they
                            // are skipped.
                            if (string.IsNullOrEmpty(component.FileName))
                            {
                                continue;
                            }

                            // The parent folder of the media file is removed, not the file alone,
                            // so everything beside it in that folder goes too.
                            var dir = Path.GetDirectoryName(Path.Combine(downloadLocation, component.FileName));

                            var dirInfo = new DirectoryInfo(dir);
                            // Media that was never downloaded has no folder; skipping here keeps
                            // Delete from throwing.
                            if (!Directory.Exists(dir))
                            {
                                continue;
                            }

                            var notInstalled = component.State==SoftwareStates.NotInstalled||component.State==SoftwareStates.Downloaded;
                            //if not installed and not modifiable delete
                            if (notInstalled&&!component.Modifiable)
                            {
                                Log?.Info("Cleaning up non-modifiable installation media in: \"" + dirInfo.FullName + "\"");
                                cleaned++;
                                dirInfo.Delete(true);
                            }
                            //if installed or mounted, or if modifiable and not installed, delete when a newer version exists
                            else if (component.State==SoftwareStates.Installed||component.State==SoftwareStates.Mounted||(component.Modifiable&&notInstalled))
                            {
                                //for older delete
                                if (!components.Any(sc => sc.ComponentId==component.ComponentId&&new Version(sc.Version)>new Version(component.Version)))
                                {
                                    continue;
                                }
                                Log?.Info("Cleaning up older installation media in: \"" + dirInfo.FullName + "\"");
                                cleaned++;
                                dirInfo.Delete(true);
                            }
                            //if 'bad' file clean up
                            else if (dirInfo.GetFiles().Any(f => Path.GetExtension(f.Name).Equals(".err")))
                            {
                                Log?.Info("Cleaning up failed download installation media: \"" + dirInfo.FullName + "\"");
                                cleaned++;
                                dirInfo.Delete(true);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Failures are contained to one component, so one locked folder does
                            // not stop cleanup of the others.
                            Log?.Error("Error cleaning up installation media: \"" + component.FileName + "\" " + ex.Message + " " + ex.StackTrace);
                        }
                    }
                    // HistorianPublisher is not null-checked here; a collected publisher throws
                    // after the loop, which the base Execute catches and logs.
                    HistorianPublisher.AddEvent(ASDUConstants.ASDUEventGuid, Resources.Software_Manager, Environment.MachineName, Version,DateTime.Now,Resources.CleanupJob_Execute_Cleanup, EventSeverity.Info, Resources.CleanupJob_Execute_ASDU_cleanup_completed, Resources.CleanupJob_Execute_ASDU_cleanup_completed);
                }
            }finally
            {
                // The count reports directories deleted so far, even when the run ends with an
                // exception.
                Log?.Info($"Finished installation media cleanup job.  Cleaned {cleaned} directories.");
            }
        }
    }
}
