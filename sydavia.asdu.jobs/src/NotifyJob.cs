/*
 * Reads a software notification's fields from the scheduler's job data and forwards them in a
 * single call through the inherited SchedulerHubAgent. Component id and version are stored on
 * inherited properties rather than locals.
 */
using System;
using System.Text;
using sydavia.asdu.common.Enums;
using sydavia.asdu.common.Interfaces;
using MessageHubAgent;
using Newtonsoft.Json;
using Quartz;

namespace sydavia.asdu.jobs
{
    public class NotifyJob: ASDUJob
    {
        public NotifyJob(IASDUSchedulerAgent schedulerAgent) : base(schedulerAgent, null)
        {
        }

        protected override void OnExecute(IJobExecutionContext context)
        {
            // The merged map combines job and trigger data, and trigger values override job values
            // with the same key.
            JobDataMap data = context.MergedJobDataMap;

            ComponentId = data.GetString("componentId");
            Version = data.GetString("componentVersion");

            string sType = data.GetString("type");
            string title = data.GetString("title");
            string sNextTask = data.GetString("nexttask");

            // If the text is null or matches no member, TryParse leaves the enum at its default
            // value and the notification is still sent.
            Enum.TryParse(sType, out SoftwareNotificationType type);
            Enum.TryParse(sNextTask, out SoftwareTaskTypes nextTask);

            string notification = data.GetString("notification");
            MessageParams messageParms = null;

            // The message details are optional, so messageParms stays null when the key is absent.
            if (data.ContainsKey("message"))
            {
                messageParms = JsonConvert.DeserializeObject<MessageParams>(data.GetString("message"));
            }

            SchedulerHubAgent.SendNotification(ComponentId, Version, type, notification, title, nextTask, messageParms);
        }
    }
}
