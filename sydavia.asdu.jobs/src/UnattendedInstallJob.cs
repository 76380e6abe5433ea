/*
 * Installs one component silently through an IInstaller and reports the outcome: a NotifyJob
 * queued on the scheduler, a historian event, and on success a state change to Installed.
 * OnExecute copies the job key name, componentId and componentVersion into the base job's
 * properties. It also reads the component name into a field before calling the installer, because
 * both report methods read those values. Quartz's DisallowConcurrentExecution stops two runs of
 * the same job definition from overlapping.
 */
using System;
using Quartz;
using sydavia.asdu.common;
using System.Runtime.CompilerServices;
using sydavia.asdu.common.Enums;
using sydavia.asdu.common.Interfaces;
using sydavia.asdu.common.Properties;
using sydavia.historian.contract;
using sydavia.historianclient;
using Resources = sydavia.asdu.common.Properties.Resources;

namespace sydavia.asdu.jobs
{
    //Unattended installs run the install silently in the background
    [DisallowConcurrentExecution]
    public class UnattendedInstallJob : ASDUJob
    {
        /// <summary>
        /// May be null; OnExecute then reports failure without trying an install.
        /// </summary>
        private readonly IInstaller _installer;
        private readonly System.Func<IProductMatrixReader> _readerFactory;
        /// <summary>
        /// Shared with the report methods; set on each run before either of them is called.
        /// </summary>
        private string _componentName;

        public UnattendedInstallJob(IInstaller installer, IASDUSchedulerAgent schedulerAgent, IHistorianPublisher historianPublisher, System.Func<IProductMatrixReader> readerFactory) : base(schedulerAgent, historianPublisher) 
        {
            _installer = installer;
            _readerFactory = readerFactory;
        }

        protected override void OnExecute(IJobExecutionContext context)
        {
            JobDataMap jobDataMap = context.MergedJobDataMap;
            JobId = context.JobDetail.Key.Name;
            ComponentId = jobDataMap.GetString("componentId");
            Version = jobDataMap.GetString("componentVersion");

            Log.Info("Executing Unattended Install Job for:  " + ComponentId + " " + Version);

            using (var reader = _readerFactory())
            {
                // The reader is disposed before the install starts, so it is not held open during
                // the install.
                _componentName = reader.GetComponentName(ComponentId, Version);
            }

            if (_installer == null)
            {
                Log.Warn("Installer not created, update abandoned.");
                ReportInstallationFailure();
            }
            else
            {
                bool installResult;
                try
                {
                    // The true argument asks the installer for silent mode. A false result and any
                    // exception from the install are both reported as failure.
                    installResult = _installer.Install(ComponentId, Version, true);
                }
                catch (Exception ex)
                {
                    // The exception is logged here and turned into a false result, so an exception
                    // from Install never leaves the job.
                    Log.Error(ex.Message + "\r\n" + ex.StackTrace);
                    installResult = false;
                }
                if (installResult) ReportInstallationSuccess();
                else ReportInstallationFailure();
            }
        }

        /// <summary>
        /// Queues a Success notification whose next task is an update check, marks the component
        /// Installed, then records an Info event. new Guid throws a FormatException if ComponentId
        /// is not a GUID string, and by then the notification and state change have already been
        /// sent.
        /// </summary>
        private void ReportInstallationSuccess()
        {
            Log.Info("Component installed successfully: " + _componentName + ", " + Version);

            var parameters = GetBaseJobParams();
            parameters.Add("type", SoftwareNotificationType.Success.ToString());
            parameters.Add("notification", _componentName + Resources.InstallJob_Execute__installed_successfully);
            parameters.Add("title", Resources.InstallJob_Execute_Install);
            parameters.Add("nexttask", SoftwareTaskTypes.UpdateCheck.ToString());
            SchedulerHubAgent.Scheduler.AddJob<NotifyJob>(parameters);

            SchedulerHubAgent.SoftwareStateChanged(ComponentId, Version, SoftwareStates.Installed);

            // Log component installation success
            HistorianPublisher.AddEvent(new Guid(ComponentId), _componentName, Environment.MachineName, Version, DateTime.Now, Resources.InstallJob_Execute_Install,
                EventSeverity.Info, Resources.InstallJob_Execute_Install_Complete, _componentName + Resources.InstallJob_Execute__installed_successfully);
        }

        /// <summary>
        /// Same steps as the success path with Error severity, except that the software state is
        /// left unchanged. Here too, a non-GUID ComponentId makes new Guid throw after the
        /// notification has been queued.
        /// </summary>
        private void ReportInstallationFailure()
        {
            Log.Error("Component failed to install: " + _componentName + ", " + Version);
            
            var parameters = GetBaseJobParams();
            parameters.Add("type", SoftwareNotificationType.Error.ToString());
            parameters.Add("notification", Resources.Installation_Component_Install_Failed + " " + _componentName);
            parameters.Add("title", Resources.InstallJob_Execute_Install);
            parameters.Add("nexttask", SoftwareTaskTypes.UpdateCheck.ToString());
            SchedulerHubAgent.Scheduler.AddJob<NotifyJob>(parameters);

            // Log failure
            HistorianPublisher.AddEvent(new Guid(ComponentId), _componentName, Environment.MachineName, Version, DateTime.Now, Resources.InstallJob_Execute_Install,
                EventSeverity.Error, Resources.InstallJob_Execute_Install_Complete, Resources.Installation_Component_Install_Failed + " " + _componentName);
        }
    }
}
