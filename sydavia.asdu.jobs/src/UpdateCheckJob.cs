/*
 * Reloads the product definitions through IProductMatrixMaintenance and, when that works, records
 * a historian event and queues an InstallCheckJob carrying any requesting user's message. A failed
 * reload result or any exception goes to Error, which records an error event and sends an error
 * notification. Quartz's DisallowConcurrentExecution keeps two runs of this job definition from
 * overlapping.
 */
using System;
using sydavia.asdu.common;
using sydavia.asdu.common.Enums;
using sydavia.asdu.common.Interfaces;
using sydavia.asdu.common.Properties;
using sydavia.historian.contract;
using Newtonsoft.Json;
using Quartz;
using Resources = sydavia.asdu.common.Properties.Resources;
using MessageHubAgent;
using sydavia.cloud.common.Enum;
using sydavia.historianclient;

namespace sydavia.asdu.jobs
{
    [DisallowConcurrentExecution]
    public class UpdateCheckJob : ASDUJob
    {
        private readonly IProductMatrixMaintenance _productMatrixMaintenance;

        public UpdateCheckJob(IASDUSchedulerAgent schedulerAgent, IHistorianPublisher historianPublisher, IProductMatrixMaintenance productMatrixMaintenance)
            : base(schedulerAgent, historianPublisher)
        {
           
            _productMatrixMaintenance = productMatrixMaintenance;
        }

        protected override void OnExecute(IJobExecutionContext context)
        {
            Log.Info("Starting update check job");
            try
            {
                Log.Info("Downloading latest product definitions...");

                // The Success and Skipped (already up to date) results log completion. Any other result is
                // reported as an error, as a thrown one is, and no install check is queued.
                var loadResult = _productMatrixMaintenance.Reload();
                if (loadResult == RepositoryOperationResult.Success || 
                    loadResult == RepositoryOperationResult.Skipped)
                {
                    HistorianPublisher.AddEvent(ASDUConstants.ASDUEventGuid, Resources.Software_Manager, Environment.MachineName, Version, DateTime.Now,
                        Resources.UpdateCheckJob_Execute_Update_Check, EventSeverity.Info, Resources.UpdateCheckJob_Execute_Update_Check_Complete, Resources.UpdateCheckJob_Execute_ASDU_Checked_for_updates);
                }
                else
                {
                    Error($"{Resources.UpdateCheckJob_Execute_Update_Check_Error}: {loadResult}");
                    return;
                }

                var parameters = GetBaseJobParams();
                if (context.MergedJobDataMap.ContainsKey("message"))
                {
                    // The message is forwarded as the raw JSON string, and InstallCheckJob
                    // deserializes it.
                    parameters["message"] = context.MergedJobDataMap.GetString("message");
                }
                Log.Info("Scheduling install check job.");
                SchedulerHubAgent.Scheduler.AddJob<InstallCheckJob>(parameters);
            }
            catch (Exception ex)
            {
                // Exceptions from the reload, the event or the scheduling are caught here and
                // reported through Error rather than leaving the job.
                Error(ex.Message);
            }
            finally
            {
                Log.Info("Complete update check job");
            }
        }

        /// <summary>
        /// Records an Error event in the UpdateCheck category with the given text, using an empty
        /// string for null, then sends the UI an Error notification whose next task is
        /// NotifyUpdateCheckFailed.
        /// </summary>
        protected  void Error(string errorMessage)
        {
            HistorianPublisher.AddEvent(ASDUConstants.ASDUEventGuid, Resources.Software_Manager, Environment.MachineName, Version, DateTime.Now, Resources.Category_UpdateCheck, 
                EventSeverity.Error, Resources.UpdateCheckJob_Execute_Update_Check_Complete, errorMessage ?? "");

            // Both id arguments are Guid.Empty rendered as strings.
            SchedulerHubAgent.SendNotification($"{Guid.Empty}", $"{Guid.Empty}", SoftwareNotificationType.Error, Resources.UpdateCheckJob_Execute_Update_Check_Error,
                Resources.UpdateCheckJob_Execute_Update_Check, SoftwareTaskTypes.NotifyUpdateCheckFailed);
        }
    }
}
