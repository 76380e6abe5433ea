/*
 * Reads the latest state of every software component through a product matrix reader, then sends
 * that list to the UI, may queue DownloadJob and NotifyJob runs, and records historian events.
 * Each run gets a new reader from the factory and disposes it once the component list and the
 * post-install check are done. Every later step works on the materialized list. Optional job data
 * adds two extras: a "message" entry holds a JSON MessageParams for the requesting user, and
 * componentId plus componentVersion entries trigger a check of whether that install took effect.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using sydavia.asdu.common;
using sydavia.asdu.common.Enums;
using sydavia.asdu.common.Interfaces;
using sydavia.asdu.common.Properties;
using sydavia.asdu.db.productmatrix.model;
using sydavia.asdu.installation;
using sydavia.asdu.installation.InstallationSignatureRunners;
using sydavia.historian.contract;
using sydavia.historianclient;
using MessageHubAgent;
using Newtonsoft.Json;
using Quartz;
using Resources = sydavia.asdu.common.Properties.Resources;

namespace sydavia.asdu.jobs
{
    public class InstallCheckJob : ASDUJob
    {      
        /// <summary>
        /// Only AutoExecute is read from the download settings; the time at which auto-downloads
        /// are queued comes from StartTime in the update-check settings held in _updateConfig.
        /// </summary>
        private readonly ASDUDownloadConfiguration _downloadConfig;
        private readonly ASDUDownloadConfiguration _updateConfig;
        private readonly IInstallChecker _installChecker;
        /// <summary>
        /// A factory rather than a reader, so each run opens its own reader and disposes it inside
        /// OnExecute.
        /// </summary>
        private readonly System.Func<IProductMatrixReader> _readerFactory;
        public InstallCheckJob(ISchedulerConfigurationService configurationService, IInstallChecker installChecker, IASDUSchedulerAgent schedulerAgent, IHistorianPublisher historianPublisher, System.Func<IProductMatrixReader> readerFactory) : base(schedulerAgent, historianPublisher)
        {
            _installChecker = installChecker;
            _downloadConfig = configurationService.DownloadConfiguration;
            _updateConfig = configurationService.UpdateCheckConfiguration;
            _readerFactory = readerFactory;
        }

        protected override void OnExecute(IJobExecutionContext context)
        {
            Log.Info("Starting Install Check Job");
            try
            {
                // Stays null when the job data has no "message" key; the UI send then gets null
                // and the notification below carries no message entry.
                MessageParams requestingUserMessage = null;
                if (context.MergedJobDataMap.ContainsKey("message"))
                {
                    requestingUserMessage = JsonConvert.DeserializeObject<MessageParams>(context.MergedJobDataMap.GetString("message"));
                }

                List<ISoftwareComponent> components;

                using (var reader = _readerFactory())
                {
                    // ToList enumerates the components while the reader is still open, because the
                    // Where and Exists calls below run after it has been disposed.
                    components = _installChecker.GetLatestSoftwareComponents(reader).ToList();
                    // Runs on the same reader before disposal; it only records historian events
                    // and does not change the component list.
                    PerformInstallSuccessCheck(context, reader);
                }

                // Send the list of components to the UI.
                SchedulerHubAgent.SendComponentList(components, requestingUserMessage);

                // Schedule auto-downloads if configured and if it's the scheduled time.
                if (_downloadConfig.AutoExecute)
                {
                    // Only the hour and minute are compared, so auto-downloads are queued only
                    // when this job runs inside the configured start minute; any other run just
                    // logs and waits. If the job fires twice in that minute, components still in
                    // UpdatesAvailable are queued twice.
                    if (DateTime.Now.TimeOfDay.Hours == _updateConfig.StartTime.Hours &&
                        DateTime.Now.TimeOfDay.Minutes == _updateConfig.StartTime.Minutes)
                    {
                        // Updates not yet downloaded only. The queued DownloadJob gets
                        // DownloadedUpdatesAvailable as the next state.
                        foreach (ISoftwareComponent component in components.Where(i => i.State == SoftwareStates.UpdatesAvailable))
                        {
                            // componentId and componentVersion are the same keys that InstallJob
                            // and UnattendedInstallJob read from their job data.
                            Dictionary<string, object> parameters =
                                new Dictionary<string, object>
                            {
                                {"componentId", component.ComponentId.ToString()},
                                {"componentVersion", component.Version},
                                {"nextSoftwareState",SoftwareStates.DownloadedUpdatesAvailable.ToString()}
                            };

                            // One historian event per queued component, carrying the component's
                            // version and title rather than the job's.
                            HistorianPublisher.AddEvent(ASDUConstants.ASDUEventGuid,
                                    Resources.Software_Manager,
                                    Environment.MachineName,
                                    component.Version,
                                    DateTime.Now,
                                    Resources.InstallCheckJob_AutoDownload,
                                    EventSeverity.Info,
                                    component.Title,
                                    "");

                            Log.Info("Scheduling automatic download for " + component.Title + " " + component.Version);
                            SchedulerHubAgent.Scheduler.AddJob<DownloadJob>(parameters);
                        }
                    }
                    else
                    {
                        // With StartTime at 02:30, a run at 02:30:40 queues downloads, while a run
                        // at 02:31 logs this line instead.
                        Log.Info($"Automatic downloads will be scheduled at next update check time: {_updateConfig.StartTime}");
                    }
                }

                // If there are downloads available,send notification.
                if (components.Exists(c => c.State == SoftwareStates.UpdatesAvailable))
                {
                    // At most one notification is queued per run, however many components have
                    // updates available.
                    var notifyParams = GetBaseJobParams();
                    notifyParams.Add("type", SoftwareNotificationType.Success.ToString());
                    notifyParams.Add("notification",
                        Resources.InstallCheckJob_Execute_There_are_updates_available_for_download);
                    notifyParams.Add("title", Resources.InstallCheckJob_Execute_Updates_Available);
                    notifyParams.Add("nexttask", SoftwareTaskTypes.ShowMainWindow.ToString());
                    if (requestingUserMessage != null)
                    {
                        // Serialized back to a string so the NotifyJob receives the message in the
                        // same JSON form this job read it in.
                        notifyParams.Add("message", JsonConvert.SerializeObject(requestingUserMessage));
                    }
                    Log.Info("Sending software update notification.");
                    SchedulerHubAgent.Scheduler.AddJob<NotifyJob>(notifyParams);
                }

                // Reached only if nothing above threw; the try has no catch, so an exception skips
                // this event and leaves OnExecute after the finally logs completion.
                HistorianPublisher?.AddEvent(ASDUConstants.ASDUEventGuid,
                    Resources.Software_Manager,
                    Environment.MachineName,
                    Version,
                    DateTime.Now,
                    Resources.InstallCheckJob_Execute_Install_Check,
                    EventSeverity.Info,
                    Resources.InstallCheckJob_Execute_Install_Check_Complete,
                    Resources.InstallCheckJob_Execute_ASDU_ran_the_local_install_check);
            }
            finally
            {
                // Runs whether the job finished or threw, so every start log line has a matching
                // completion line.
                Log.Info("Completed Install Check Job");
            }
        }

        /// <summary>
        /// Looks up the component version named in the job data and records an Info event if it now
        /// shows as installed, or a Warning event if not. Nothing is recorded when componentId is
        /// missing, blank or not a GUID, when componentVersion is absent, or when the reader finds
        /// no such component.
        /// </summary>
        private void PerformInstallSuccessCheck(IJobExecutionContext context, IProductMatrixReader reader)
        {
            // This job can sometimes be run right after an install, as a check to see if the previous install succeeded.
            if (context.MergedJobDataMap.ContainsKey("componentId") && !string.IsNullOrWhiteSpace(context.MergedJobDataMap["componentId"] as string) && context.MergedJobDataMap.ContainsKey("componentVersion"))
            {
                var componentVersion = context.MergedJobDataMap.GetString("componentVersion");
                if (Guid.TryParse(context.MergedJobDataMap.GetString("componentId"), out var id))
                {
                    var component = reader.SelectComponentVersion(id, componentVersion);
                    if (component != null)
                    {
                        // Installed when at least one non-null signature gets a runner whose
                        // IsInstalled returns true; a null runner counts as not installed. With
                        // signatures [null, s1] where s1's runner reports false, the result is
                        // false and the Warning branch runs; an empty signature list also gives
                        // false.
                        if (component.InstallationSignatures.Any(i => i != null && SignatureRunnerFactory.GetRunner(i)?.IsInstalled() == true))
                        {
                            // Recorded against the component's own id and name, not the general
                            // ASDU event id used elsewhere in this job.
                            HistorianPublisher?.AddEvent(id,
                                component.ComponentDefinition.Name,
                                Environment.MachineName,
                                Version,
                                DateTime.Now,
                                Resources.Category_Install,
                                EventSeverity.Info,
                                Resources.Installation_Title,
                                Resources.Installation_Component_Version_Installed +
                                component.ComponentDefinition.Name + " " + component.Version);
                        }
                        else
                        {
                            HistorianPublisher?.AddEvent(id,
                                component.ComponentDefinition.Name,
                                Environment.MachineName,
                                Version,
                                DateTime.Now,
                                Resources.Category_Install,
                                EventSeverity.Warning,
                                Resources.Installation_Title,
                                Resources.Installation_Component_Install_Failed +
                                component.ComponentDefinition.Name +
                                " " + component.Version);
                        }
                    }
                }
            }
        }
    }
}
