/*
 * Wraps a Quartz scheduler so callers can add one-off, repeating, weekly and chained jobs and
 * later find, trigger or delete them by id. Most jobs are keyed by an id string as the name and
 * the job type's full name as the group, and that id is also copied into the job data as
 * "actionId". Lookups by id alone scan every group, because the group is not known from the id.
 * Repeating schedules come from a JobConfiguration through CreateTrigger, and chained jobs share a
 * group, trigger and listener that are all named after the chain id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using sydavia.scheduler.common;
using MessageHubCommon;
using Quartz;
using Quartz.Impl.Matchers;
using Quartz.Listener;


namespace sydavia.scheduler
{
    public class JobScheduler : IJobScheduler
    {
        private readonly IScheduler _scheduler;
        protected ILogger Log { get; }

        /// <summary>
        /// The logger factory is optional and receives this type's name; with no factory Log stays
        /// null, which is why every log call uses the null-conditional operator.
        /// </summary>
        public JobScheduler(IScheduler scheduler, Func<string, ILogger> loggerFactory = null)
        {
            _scheduler = scheduler;
            Log = loggerFactory?.Invoke(GetType().Name);
        }

        public string AddJob<T>(Dictionary<string, object> jobParams, JobConfiguration configuration)
            where T : IJob
        {
            var actionId = Guid.NewGuid().ToString();
            var job = JobBuilder.Create<T>()
                .WithIdentity(new JobKey(actionId, typeof(T).FullName)).Build();
            var trigger = CreateTrigger(configuration);

            if (jobParams != null)
                foreach (var key in jobParams.Keys)
                    job.JobDataMap[key] = jobParams[key];

            // This is written after the caller's parameters, so an "actionId" entry in jobParams
            // is overwritten by the generated id.
            job.JobDataMap["actionId"] = actionId;
            _scheduler.ScheduleJob(job, trigger);
            return actionId;
        }

        public string AddJob<T>(string jobId, JobConfiguration configuration)
            where T : IJob
        {
            var job = JobBuilder.Create<T>()
                .WithIdentity(new JobKey(jobId, typeof(T).FullName)).Build();
            var trigger = CreateTrigger(configuration);

            job.JobDataMap["actionId"] = jobId;
            _scheduler.ScheduleJob(job, trigger);
            return jobId;
        }

        public IJobDetail AddDurableJob<T>(string jobId)
            where T : IJob
        {
            var job = JobBuilder.Create<T>()
                .WithIdentity(new JobKey(jobId, typeof(T).FullName))
                .StoreDurably(true)
                .Build();

            job.JobDataMap["actionId"] = jobId;

            _scheduler.AddJob(job, false);
            Log?.Debug($"Adding durable job {job.Key}");

            return job;
        }

        public void UpdateWeeklyTrigger(IJobDetail jobDetail, DayOfWeek day, TimeSpan? time = null,
            string description = null)
        {
            // Naming the trigger after the job key's text plus the day name, in the
            // "weeklyTriggers" group, gives at most one trigger per job and weekday, so the
            // unschedule below replaces any earlier time for that day.
            var triggerKey = new TriggerKey(jobDetail.Key + day.ToString(), "weeklyTriggers");
            _scheduler.UnscheduleJob(triggerKey);

            Log?.Debug($"Removing scheduled job trigger: {triggerKey.Name} {triggerKey.Group}");

            // A null time only removes the day's existing trigger, which lets callers clear a
            // weekday.
            if (time == null)
                return;

            // Only the Hours and Minutes components of time are used, so 09:30:45 fires at 09:30;
            // after a misfire the trigger waits for the next week instead of firing late.
            var triggerBuilder = TriggerBuilder.Create().WithIdentity(triggerKey)
                .WithSchedule(CronScheduleBuilder
                    .WeeklyOnDayAndHourAndMinute(day, time.Value.Hours, time.Value.Minutes)
                    .WithMisfireHandlingInstructionDoNothing())
                .ForJob(jobDetail.Key);

            if (description != null)
                triggerBuilder.WithDescription(description);

            _scheduler.ScheduleJob(triggerBuilder.Build());
            Log?.Debug(
                $"Scheduled job {jobDetail.Key} with trigger: {triggerKey.Name} {triggerKey.Group}");
        }

        /// <summary>
        /// Returns null when no group holds a job with this id; otherwise it blocks until Quartz
        /// returns the stored detail.
        /// </summary>
        public IJobDetail GetJobDetail(Guid taskId)
        {
            var jobKey = FindJob(taskId);

            if (jobKey == null)
                return null;

            var result = _scheduler.GetJobDetail(jobKey);
            result.Wait();
            return result.Result;
        }

        public void RemoveTrigger(TriggerKey triggerKey)
        {
            _scheduler.UnscheduleJob(triggerKey);
        }

        public void ScheduleJob(ITrigger trigger)
        {
            _scheduler.ScheduleJob(trigger);
        }


        /// <summary>
        /// The default delay of zero starts the job now; a given jobId becomes the key name,
        /// otherwise a fresh GUID is used.
        /// </summary>
        public string AddJob<T>(Dictionary<string, object> jobParams, TimeSpan delay = default, Guid? jobId = null)
            where T : IJob
        {
            var actionId = (jobId ?? Guid.NewGuid()).ToString();
            var job = JobBuilder.Create<T>()
                .WithIdentity(new JobKey(actionId, typeof(T).FullName)).Build();

            // The trigger has no schedule of its own, so the job fires once at local time now plus
            // the delay.
            var trigger = TriggerBuilder.Create().StartAt(DateTime.Now + delay).Build();

            if (jobParams != null)
                foreach (var key in jobParams.Keys)
                    job.JobDataMap[key] = jobParams[key];

            job.JobDataMap["actionId"] = actionId;
            _scheduler.ScheduleJob(job, trigger);
            return actionId;
        }


        /// <summary>
        /// Removes everything ScheduleChainedJobs set up for this chain: the start trigger keyed
        /// (jobChainId, jobChainId), the listener of that name and every job in the chain's group.
        /// </summary>
        public void RemoveChainedJobs(string jobChainId)
        {
            _scheduler.UnscheduleJobs(new[] { new TriggerKey(jobChainId, jobChainId) });
            _scheduler.ListenerManager.RemoveJobListener(jobChainId);
            _scheduler.DeleteJobs(_scheduler.GetJobKeys(GroupMatcher<JobKey>.GroupEquals(jobChainId)).Result);
        }

        /// <summary>
        /// Every job gets a new GUID name in a group named after the chain, and the listener runs
        /// each job after its predecessor finishes, in array order; the same jobParams are copied
        /// into each job. An empty jobs array fails at jobDetails[0].
        /// </summary>
        public string ScheduleChainedJobs(Type[] jobs, Dictionary<string, object> jobParams, TimeSpan delay)
        {
            var jobDetails = new List<IJobDetail>();
            var jobChainId = Guid.NewGuid().ToString();

            foreach (var job in jobs)
            {
                var jobDetail = JobBuilder.Create(job)
                    .WithDescription($"Chained job item {job.Name}, jobChainId:{jobChainId}")
                    .StoreDurably(false)
                    .WithIdentity(Guid.NewGuid().ToString(), jobChainId).Build();
                jobDetail.JobDataMap["actionId"] = Guid.NewGuid().ToString();

                if (jobParams != null)
                    foreach (var key in jobParams.Keys)
                        jobDetail.JobDataMap[key] = jobParams[key];

                jobDetails.Add(jobDetail);
            }

            var listener = _scheduler.ListenerManager.GetJobListeners()
                    .FirstOrDefault(l => l.Name == jobChainId)
                as JobChainingJobListener;

            if (listener == null)
            {
                // The listener only watches the chain's group, so links cannot fire for jobs
                // outside this chain.
                listener = new JobChainingJobListener(jobChainId);

                _scheduler.ListenerManager.AddJobListener(listener,
                    GroupMatcher<JobKey>.GroupEquals(jobChainId));
            }

            // Starts at 1 so each pair (i-1, i) is linked; jobs after the first have no trigger,
            // so they are stored non-durably while awaiting scheduling until the listener fires
            // them.
            for (var i = 1; i < jobDetails.Count; i++)
            {
                listener.AddJobChainLink(jobDetails[i - 1].Key, jobDetails[i].Key);
                _scheduler.AddJob(jobDetails[i], replace: false, storeNonDurableWhileAwaitingScheduling: true);
            }

            var trigger = TriggerBuilder.Create()
                .WithDescription($"Trigger for chained jobs.  jobChainId:{jobChainId}")
                .WithIdentity(jobChainId, jobChainId)
                .StartAt(DateTime.UtcNow + delay)
                .Build();


            // Only the first job is scheduled; it fires at UTC now plus the delay and starts the
            // chain.
            _scheduler.ScheduleJob(jobDetails[0], trigger);

            return jobChainId;
        }

        public void ScheduleJob(IJobDetail jobDetail, ITrigger trigger)
        {
            _scheduler.ScheduleJob(jobDetail, trigger);
        }

        /// <summary>
        /// A RepeatInterval of zero or below gives one firing at today's local midnight plus
        /// StartTime; with StartTime 09:30 set after 09:30 has passed, that start time is already
        /// in the past.
        /// </summary>
        private static ITrigger CreateTrigger(JobConfiguration config)
        {
            if (config.RepeatInterval <= 0)
                return TriggerBuilder.Create().StartAt(DateTime.Now.Date + config.StartTime).Build();

            return CreateTriggerWithRepeats(config);
        }

        private static ITrigger CreateTriggerWithRepeats(JobConfiguration config)
        {
            // A negative Repeats repeats forever; otherwise it is the count of extra firings, so
            // StartTime 09:30, RepeatInterval 6 and Repeats 2 fire at 09:30, 15:30 and 21:30.
            return config.Repeats < 0
                ? TriggerBuilder.Create().StartAt(DateTime.Now.Date + config.StartTime)
                    .WithSimpleSchedule(x => x.WithIntervalInHours(config.RepeatInterval).RepeatForever()).Build()
                : TriggerBuilder.Create().StartAt(DateTime.Now.Date + config.StartTime)
                    .WithSimpleSchedule(x => x.WithIntervalInHours(config.RepeatInterval)
                        .WithRepeatCount(config.Repeats)).Build();
        }

        public void RemoveJob(Guid guid)
        {
            RemoveJob(guid.ToString());
        }

        /// <summary>
        /// Builds the key directly from the id and T's full name instead of scanning groups, so it
        /// only finds jobs added with T as the type.
        /// </summary>
        public void RemoveJob<T>(Guid guid)
        {
            var jobKey = new JobKey(guid.ToString(), typeof(T).FullName);
            if (_scheduler.DeleteJob(jobKey).Result)
                Log?.Debug($"Deleted {jobKey}");
        }

        /// <summary>
        /// An id not found in any group is ignored; the debug message is only logged when Quartz
        /// reports the job was deleted.
        /// </summary>
        public void RemoveJob(string taskId)
        {
            var jobKey = FindJob(taskId);

            if (jobKey == null)
                return;

            if (_scheduler.DeleteJob(jobKey).Result)
                Log?.Debug($"Deleted Job {jobKey}");
        }

        private JobKey FindJob(Guid taskId)
        {
            return FindJob(taskId.ToString());
        }

        /// <summary>
        /// Returns a key for the first group whose job names include taskId. Any exception while
        /// listing groups or keys is logged and results in null, so a failed lookup looks the same
        /// as an absent job.
        /// </summary>
        private JobKey FindJob(string taskId)
        {
            try
            {
                foreach (var groupName in _scheduler.GetJobGroupNames().Result)
                {
                    var groupMatcher = GroupMatcher<JobKey>.GroupEquals(groupName);

                    var hasJob = _scheduler.GetJobKeys(groupMatcher).Result
                        .Any(jobKey => jobKey.Name.Equals(taskId));

                    if (hasJob)
                        return new JobKey(taskId, groupName);
                }
            }
            catch (Exception ex)
            {
                Log?.Error(ex.ToString());
            }

            return null;
        }

        public bool JobExists(Guid taskId)
        {
            return FindJob(taskId) != null;
        }


        public void Stop()
        {
            _scheduler.Shutdown();
        }

        public int ActiveJobCount
        {
            // Counts only jobs running right now on this scheduler, blocking until Quartz answers.
            get { return _scheduler.GetCurrentlyExecutingJobs().Result.Count; }
        }

        public IReadOnlyCollection<JobKey> GetJobKeys()
        {
            // Blocks until Quartz returns the keys of jobs in every group.
            return _scheduler.GetJobKeys(GroupMatcher<JobKey>.AnyGroup()).Result;
        }

        public void TriggerJob(JobKey jobKey)
        {
            _scheduler.TriggerJob(jobKey);
        }

        public void Start()
        {
            _scheduler.Start();
        }
    }
}
