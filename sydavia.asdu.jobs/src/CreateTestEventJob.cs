/*
 * Quartz test job that publishes a debug-severity historian event for the Guid stored under Id,
 * numbering its details from the Cnt counter that PersistJobDataAfterExecution carries between
 * runs.
 */
using System;
using sydavia.asdu.common.Interfaces;
using sydavia.historian.contract;
using sydavia.historianclient;
using Quartz;

namespace sydavia.asdu.jobs
{
    /// <summary>
    /// Test job adds Test Events
    /// </summary>
    [PersistJobDataAfterExecution]
    public class CreateTestEventJob : ASDUJob
    {
        public static Guid JobID = Guid.Parse("EEC91AB3-9528-4C0E-BAE7-038D7C2C40CB");
        public static string IdProperty = "Id";
        public static string CntProperty = "Cnt";

        public CreateTestEventJob(IASDUSchedulerAgent agent, IHistorianPublisher publisher)
            : base(agent, publisher)
        {
            Console.WriteLine("Create EventTestJob");
        }

        protected override void OnExecute(IJobExecutionContext context)
        {
            var jobData = context.MergedJobDataMap;
            var compId = Guid.Parse(jobData.GetString(IdProperty));
            // The post-increment in details prints the stored count and then count plus one twice:
            // Cnt 5 reads 5, 6, 6.
            var lineNbr = jobData.GetInt(CntProperty);
            // Create specific error report
            var details = $"{lineNbr++}\r\n{lineNbr}\r\n{lineNbr}\r\nEnd";
            HistorianPublisher?.AddEvent(compId, "EventTest", Environment.MachineName, "1.0", DateTime.Now, "Test", EventSeverity.Debug
                , "Test - Really Long Summary Information Due to Vomit of the Mouth!", details);
            // Written to the job detail's own map, which is persisted, so the next run starts from
            // 6.
            context.JobDetail.JobDataMap.Put(CntProperty, lineNbr);
        }
    }
}
