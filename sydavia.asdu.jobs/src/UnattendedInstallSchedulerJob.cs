/*
 * Picks components that have updates available or already downloaded and that can install
 * silently. For each one it schedules a chain of DownloadJob, UnattendedInstallJob and
 * InstallCheckJob on the scheduler. The reader stays open only while the candidates and their
 * names are collected. Chains are scheduled in ascending order of each component's highest
 * install-command execution order, with start delays spaced three minutes apart, and the user gets
 * a notification carrying each chain's job id.
 */
using sydavia.asdu.common.Enums;
using Quartz;
using System;
using System.Collections.Generic;
using System.Linq;
using sydavia.asdu.common;
using sydavia.historian.contract;
using Resources = sydavia.asdu.common.Properties.Resources;
using sydavia.asdu.common.Interfaces;
using sydavia.asdu.db.productmatrix.model;
using sydavia.historianclient;

namespace sydavia.asdu.jobs
{
    //do not allow multiple instances
    [DisallowConcurrentExecutionAttribute]
    public class UnattendedInstallSchedulerJob : ASDUJob
    {
        private readonly IInstallChecker _installChecker;
        private readonly System.Func<IProductMatrixReader> _readerFactory;

        public UnattendedInstallSchedulerJob(IInstallChecker installChecker, 
            IASDUSchedulerAgent schedulerAgent, 
            IHistorianPublisher historianPublisher,
            System.Func<IProductMatrixReader> readerFactory) 
            : base(schedulerAgent, historianPublisher)
        {
            _installChecker = installChecker; 
            _readerFactory = readerFactory;
        }

        /// <summary>
        /// Runs the unattended install for each component it is able to run unattended in a chain job.
        /// </summary>
        /// <param name="context"></param>
        protected override void OnExecute(IJobExecutionContext context)
        {
            // context and its trigger are read with null-conditional access, so a missing trigger
            // only blanks this log text.
            Log.Info($"Running the unattended installer scheduler job.  Triggered by: {context?.Trigger?.JobKey} {context?.Trigger?.StartTimeUtc.ToLocalTime().TimeOfDay}");

            var componentsToUpdate = new List<(string Title, int Order, string ComponentId, string Version, string Name)>();
            using (var reader = _readerFactory())
            {
                // Downloaded updates are included as well as available ones, so an auto-download
                // already queued can still become an unattended install.
                foreach (var component in _installChecker.GetLatestSoftwareComponents(reader).Where(i => i.State == SoftwareStates.UpdatesAvailable || i.State == SoftwareStates.DownloadedUpdatesAvailable))
                {
                    if (CanRunUnattended(reader, component, out var order))
                    {
                        var componentName = reader.GetComponentName(component.ComponentId, component.Version);
                        // Order is the highest ExecutionOrder among the component's run commands,
                        // as computed by CanRunUnattended.
                        componentsToUpdate.Add((component.Title, order, component.ComponentId.ToString(), component.Version, componentName));
                    }
                }
            }

            if (componentsToUpdate.Count == 0)
            {
                Log.Info("No unattended installation updates detected.");
                return;
            }
            // Delays grow by three minutes per chain: the first starts after 2 minutes, the second
            // after 5, the third after 8.
            var delay = TimeSpan.FromMinutes(2);
            // OrderBy is stable, so components with equal order keep the order in which the
            // install checker returned them.
            foreach (var component in componentsToUpdate.OrderBy(i => i.Order))
            {
                Log.Info("Scheduling unattended installation for: " + component.Title + " " + component.Version);

                Dictionary<string, object> parameters = GetBaseJobParams();
                // Indexer assignment replaces any base parameter of the same name instead of
                // throwing, as Add would on a duplicate key.
                parameters["componentId"] = component.ComponentId;
                parameters["componentVersion"] = component.Version;
                // The id returned for the chain goes out with the notification below.
                var jobId = SchedulerHubAgent.Scheduler.ScheduleChainedJobs(new []{ typeof(DownloadJob), typeof(UnattendedInstallJob), typeof(InstallCheckJob)}, parameters, delay);
                SchedulerHubAgent.SendAutoInstallationNotification(string.Format(Resources.DeferAutomaticInstallationMessaging_0component_1version, component.Name, component.Version), 
                    Resources.DeferAutomaticInstallationTitle, jobId);
                delay += TimeSpan.FromMinutes(3);
            }

        }

        /// <summary>
        /// Returns true only when the component has at least one run-type install command and every
        /// such command has a non-empty CommandSilent; other command types are ignored.
        /// executionOrder ends as the largest ExecutionOrder among run commands, starting from 0.
        /// Orders 1, 3 and null give 3, since comparing a null order gives false, and all-negative
        /// orders leave 0.
        /// </summary>
        private bool CanRunUnattended(IProductMatrixReader reader, ISoftwareComponent component, out int executionOrder)
        {
            executionOrder = 0;
            var commandRuns = new List<InstallCommandRun>();
            foreach (var command in reader.GetInstallCommands(component.ComponentId, component.Version))
            {
                if (command is InstallCommandRun commandRun)
                {
                    commandRuns.Add(commandRun);
                    if (command.ExecutionOrder > executionOrder) executionOrder = command.ExecutionOrder.Value;
                }
            }

            if (commandRuns.Count == 0 || commandRuns.Any(c => string.IsNullOrEmpty(c.CommandSilent)))
            {
                Log.Debug("Unattended installation not supported for: " + component.Title + ", " + component.Version);
                return false;
            }

            return true;
        }
    }
}
