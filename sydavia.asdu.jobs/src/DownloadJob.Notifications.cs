/*
 * The other half of DownloadJob: what follows a successful download. The component moves to the
 * state the requester asked for, the event log records the download, and the user is told that
 * the media can be installed.
 */
using System;
using sydavia.asdu.common.Enums;
using sydavia.historian.contract;
using MessageHubAgent;
using Newtonsoft.Json;
using Quartz;
using Resources = sydavia.asdu.common.Properties.Resources;

namespace sydavia.asdu.jobs
{
    public partial class DownloadJob
    {
        /// <summary>
        /// Sends the state change, the event and the download notification for a finished download.
        /// </summary>
        /// <param name="jobData">The job data: nextSoftwareState and the requesting message, when given.</param>
        private void SendNotifications(JobDataMap jobData)
        {
            var requestingUserMessage = jobData.ContainsKey("message")
                ? JsonConvert.DeserializeObject<MessageParams>(jobData.GetString("message"))
                : null;

            if (jobData.TryGetString("nextSoftwareState", out var nextSoftwareState) && Enum.TryParse(nextSoftwareState, out SoftwareStates nextState))
            {
                SchedulerHubAgent.SoftwareStateChanged(ComponentId, Version, nextState, requestingUserMessage);
            }

            HistorianPublisher?.AddEvent(new Guid(ComponentId), ComponentName, Environment.MachineName, Version, DateTime.Now, Resources.Category_Download, EventSeverity.Info, Resources.DownloadJob_Execute_Download, string.Format(Resources.DownloadJob_Execute__downloaded_successfully___Click_to_begin_installation_0component_1version, ComponentName, Version));

            SendDownloadedNotification();
        }
    }
}
