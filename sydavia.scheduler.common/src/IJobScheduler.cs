using Quartz;
using System;
using System.Collections.Generic;

namespace sydavia.scheduler.common
{
    /// <summary>
    /// Quartz-based contract for adding, chaining, triggering, rescheduling and removing jobs. Job
    /// ids are strings in some members, Guids in others and JobKeys in others, so callers must use
    /// the form each member expects. AddJob with a configuration, AddJob with params and a delay,
    /// and ScheduleChainedJobs return the job or chain id as a string; that string is the handle
    /// RemoveChainedJobs expects. ScheduleChainedJobs returns null when no chain is scheduled, so
    /// callers must check for null before removing or tracking it. ScheduleJob(ITrigger) takes only
    /// a trigger, so the job it names must already exist in the scheduler; the trigger-only
    /// overload relies on that pairing. AddDurableJob returns the IJobDetail rather than an id, and
    /// per its summary the job persists only after being triggered once after Start.
    /// UpdateWeeklyTrigger leaves time and description optional as null, so callers may change just
    /// the day. GetJobDetail may return null for an unknown id, so check JobExists or test the
    /// result first.
    /// </summary>
    public interface IJobScheduler
    {
        /// <summary>
        /// Returns the number of jobs currently active for the scheduler cluster.
        /// </summary>
        int ActiveJobCount { get; }

        /// <summary>
        /// Adds a new job to the scheduler.
        /// </summary>
        /// <typeparam name="T">Type of the job to be added</typeparam>
        /// <param name="jobId">The key (name) for the job added</param>
        /// <param name="configuration">The overriden configuration of the job</param>
        string AddJob<T>(string jobId, JobConfiguration configuration) where T : IJob;

        /// <summary>
        /// Adds a durable job.
        /// it has to be triggered at least once, after the scheduler is started, to be persistent
        /// </summary>
        /// <typeparam name="T">Type of the job to be added.</typeparam>
        /// <param name="jobId">The key (name) for the job added.</param>
        IJobDetail AddDurableJob<T>(string jobId) where T : IJob;

        /// <summary>
        /// Adds a new job to the scheduler.
        /// </summary>
        /// <typeparam name="T">Type of the job to be added</typeparam>
        /// <param name="jobParams">Parameters supplied for the run</param>
        /// <param name="jobId">The key (name) for the job added</param>
        /// <param name="delay">The delay for the first run</param>
        string AddJob<T>(Dictionary<string, object> jobParams, TimeSpan delay = default, Guid? jobId = null) where T : IJob;

        /// <summary>
        /// Schedules a chain of jobs to be executed sequentially.
        /// </summary>
        /// <param name="jobs">An array of job types to be executed in sequence.</param>
        /// <param name="jobParams">A dictionary of parameters to be passed to the jobs.</param>
        /// <param name="delay">The initial delay before the first job is executed.</param>
        /// <returns>The ID of the scheduled job chain, if one is scheduled; otherwise, null.</returns>
        string ScheduleChainedJobs(Type[] jobs, Dictionary<string, object> jobParams, TimeSpan delay);

        /// <summary>
        /// Removes a chained job, if it's not running, from the scheduler.
        /// </summary>
        /// <param name="jobChainId">The key taskId returned when scheduling the chain</param>
        void RemoveChainedJobs(string jobChainId);

        /// <summary>
        /// Adds a new job to the scheduler.
        /// </summary>
        /// <typeparam name="T">Type of the job to be added</typeparam>
        /// <param name="jobParams">Parameters supplied for the run</param>
        /// <param name="configuration">The overriden configuration of the job</param>
        string AddJob<T>(Dictionary<string, object> jobParams, JobConfiguration configuration) where T : IJob;

        /// <summary>
        /// Schedules a new job.
        /// </summary>
        /// <param name="jobDetail">The job detail object</param>
        /// <param name="trigger">The trigger for it to be running</param>
        void ScheduleJob(IJobDetail jobDetail, ITrigger trigger);

        /// <summary>
        /// Removes a job from the scheduler cluster.
        /// </summary>
        /// <param name="taskId">The key of the job to be removed</param>
        void RemoveJob(Guid taskId);

        /// <summary>
        /// Removes a job from the scheduler cluster.
        /// </summary>
        /// <typeparam name="T">Type of the job to be removed</typeparam>
        /// <param name="guid">The key of the job to be removed</param>
        void RemoveJob<T>(Guid guid);

        /// <summary>
        /// Checks if a job exists in the scheduler.
        /// </summary>
        /// <param name="taskId">The key of the job</param>
        bool JobExists(Guid taskId);

        /// <summary>
        /// Returns a job detail object.
        /// </summary>
        /// <returns>A valid IJobDetail object or null</returns>
        IJobDetail GetJobDetail(Guid taskId);

        /// <summary>
        /// Starts the scheduler.
        /// </summary>
        void Start();

        /// <summary>
        /// Stops the scheduler (waits until already running jobs are complete).
        /// </summary>
        void Stop();

        /// <summary>
        /// Gets all the job keys (task ids) of the scheduler.
        /// </summary>
        IReadOnlyCollection<JobKey> GetJobKeys();

        /// <summary>
        /// Triggers a job to run inmediately.
        /// </summary>
        /// <param name="jobKey">The job id returned by the schedule job call</param>
        void TriggerJob(JobKey jobKey);

        /// <summary>
        /// Updates the weekly trigger based on the job detail, day, and time of day.
        /// </summary>
        /// <param name="jobDetail">The job detail</param>
        /// <param name="day">The new day</param>
        /// <param name="time">The new time of day (hour and minute)</param>
        /// <param name="description">Custom description</param>
        void UpdateWeeklyTrigger(IJobDetail jobDetail, DayOfWeek day, TimeSpan? time = null, string description = null);

        /// <summary>
        /// Removes a trigger by its trigger key.
        /// </summary>
        /// <param name="triggerKey">Trigger key</param>
        void RemoveTrigger(TriggerKey triggerKey);

        /// <summary>
        /// Schedules a new trigger.
        /// It must conform to a paired JobDetail from SydaVia.JobScheduler.Contracts (junction table).
        /// </summary>
        /// <param name="trigger">The trigger to schedule</param>
        void ScheduleJob(ITrigger trigger);
    }
}
