using System;

namespace sydavia.scheduler.common
{
    /// <summary>
    /// Entry point that owns the job scheduler, relays job progress and errors to a listener, and
    /// raises MessageReceived when a message arrives for an action. Note that Progress takes
    /// version before componentId while Error takes componentId before version, so callers must
    /// match each signature's order.
    /// </summary>
    public interface ISchedulerHubAgent
    {
        /// <summary>
        /// Handlers receive the message together with its action id and the caller's context,
        /// unchanged from the event args.
        /// </summary>
        event EventHandler<ReceivedMsgEventArgs> MessageReceived;

        /// <summary>
        /// The core quartz job scheduler.
        /// </summary>
        IJobScheduler Scheduler { get; }

        /// <summary>
        /// Sends a progress update to the listener.
        /// </summary>
        void Progress(string jobId, string version, string componentId, int percentComplete, object context = null);

        /// <summary>
        /// Sends an error update to the listener.
        /// </summary>
        void Error(string jobId, string componentId, string version, string errorMessage, object context = null);

        /// <summary>
        /// Starts the scheduler service.
        /// </summary>
        void Start();

        /// <summary>
        /// Triggers all jobs in the scheduler.
        /// </summary>
        void TriggerJobs();

        /// <summary>
        /// Triggers special jobs based on the given command.
        /// </summary>
        /// <param name="command">Command for the sp job</param>
        void TriggerJobsSpecial(int command);

    }

}
