/*
 * The rule the unattended install's schedule rests on: JobScheduler.UpdateWeeklyTrigger fires the
 * job on the given weekday at the given hour and minute, and a day without a time has no trigger.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using Quartz;
using Quartz.Impl;
using sydavia.scheduler;
using Xunit;

namespace Install.Tests
{
	public class WeeklyTriggerTests
	{
		private class NoJob : IJob
		{
			public System.Threading.Tasks.Task Execute(IJobExecutionContext context) => System.Threading.Tasks.Task.CompletedTask;
		}

		private class NoJobAtAll : NoJob
		{
		}

		[Fact]
		public void WeeklyTrigger_FiresOnTheDayAtTheHourAndMinute_AndIsRemovedWithoutATime()
		{
			var quartz = new StdSchedulerFactory(new NameValueCollection { ["quartz.scheduler.instanceName"] = "weekly-trigger-tests" }).GetScheduler().Result;
			try
			{
				var scheduler = new JobScheduler(quartz);
				var job = scheduler.AddDurableJob<NoJob>(Guid.NewGuid().ToString());

				scheduler.UpdateWeeklyTrigger(job, DayOfWeek.Wednesday, new TimeSpan(20, 30, 0));
				scheduler.UpdateWeeklyTrigger(job, DayOfWeek.Saturday, new TimeSpan(1, 0, 0));
				scheduler.UpdateWeeklyTrigger(job, DayOfWeek.Saturday, null);

				var fires = quartz.GetTriggersOfJob(job.Key).Result.Select(t => t.GetNextFireTimeUtc().Value.ToLocalTime()).ToList();
				var fire = Assert.Single(fires);
				Assert.Equal((DayOfWeek.Wednesday, new TimeSpan(20, 30, 0)), (fire.DayOfWeek, fire.TimeOfDay));
				Assert.InRange(fire - DateTimeOffset.Now, TimeSpan.Zero, TimeSpan.FromDays(7));

				// A job is found in its own group, not in one whose name is part of its group's name.
				var other = scheduler.AddDurableJob<NoJobAtAll>(Guid.NewGuid().ToString());
				Assert.Equal(other.Key, scheduler.GetJobDetail(Guid.Parse(other.Key.Name))?.Key);
			}
			finally
			{
				quartz.Shutdown().Wait();
			}
		}
	}
}
