using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using sydavia.asdu.common.Interfaces;
using sydavia.historianclient;
using sydavia.scheduler.common;
using MessageHubCommon;
using Ninject;
using Quartz;

namespace sydavia.asdu.jobs
{
        /// <summary>
        /// A base class that can be extended to give us quartz jobs
        /// </summary>
        public abstract class ASDUJob : IJob
    {
        /// <summary>
        /// A weak reference to the scheduler hub agent for this agent.  We use a weak reference because the agent holds onto us and we need to evaluate when on dispose this agent is dead.
        /// </summary>
        private readonly WeakReference<IASDUSchedulerAgent> _schedulerHubAgentReference;

        /// <summary>
        /// A weak reference to the historian publisher for this agent.  We use a weak reference because the agent holds onto us and we need to evaluate when on dispose this agent is dead.
        /// </summary>
        private readonly WeakReference<IHistorianPublisher> _historianPublisherReference;

        /// <summary>
        /// Gets/sets the factory to produce loggers.
        /// </summary>
        [Inject]
        public Func<string,ILogger> LoggerFactory { get; set; }

        /// <summary>
        /// Access to the logger
        /// </summary>
        protected ILogger Log => LoggerFactory?.Invoke(GetType().Name);

        /// <summary>
        /// The identifier for this job
        /// </summary>
        protected string ComponentId = string.Empty;

        /// <summary>
        /// The version of the component
        /// </summary>
        protected string Version = string.Empty;

        /// <summary>
        /// The identifier for the quartz job
        /// </summary>
        protected string JobId;

        /// <summary>
        /// The id of the requested action
        /// </summary>
        protected string ActionId;

        /// <summary>
        /// A construct used to initialize the base
        /// </summary>
        /// <param name="schedulerAgent">The scheduler agent used to handle public communications with the private agent.</param>
        /// <param name="historianPublisher">The historian publisher used to publish events to the private agent.</param>
        protected ASDUJob(IASDUSchedulerAgent schedulerAgent, IHistorianPublisher historianPublisher)
        {
            // Only weak references are kept, so this job never keeps the agent or publisher alive;
            // both getters can return null once those objects have been collected.
            _schedulerHubAgentReference=new WeakReference<IASDUSchedulerAgent>(schedulerAgent);
            _historianPublisherReference=new WeakReference<IHistorianPublisher>(historianPublisher);
        }

        /// <summary>
        /// Gets the historian publisher
        /// </summary>
        protected IHistorianPublisher HistorianPublisher
        {
            get
            {
                // A collected target yields null rather than an exception, so callers must
                // null-check or accept a NullReferenceException.
                if (!_historianPublisherReference.TryGetTarget(out var result))
                {
                    return null;
                }

                return result;
            }
        }

        /// <summary>
        /// Gets the scheduler hub agent.
        /// </summary>
        protected IASDUSchedulerAgent SchedulerHubAgent
        {
            get
            {
                if (!_schedulerHubAgentReference.TryGetTarget(out var result))
                {
                    return null;
                }

                return result;
            }
        }

        /// <summary>
        /// Executes the job in a thread wait context.  The method <see cref="OnExecute"/> can be overridden to
        /// provide job implementation
        /// </summary>
        /// <param name="context">Provides context to the job.</param>
        public async Task Execute(IJobExecutionContext context)
        {
            // OnExecute is synchronous, so it runs on a pool thread to keep the Quartz worker from
            // blocking on the await.
            await Task.Run(() =>
            {
                // Every exception is caught and logged here, so Quartz never sees a failed job and
                // no refire or error handling on its side is triggered.
                try
                {

                    Log?.Debug("Calling OnExecute");
                    OnExecute(context);
                }
                catch (Exception ex)
                {
                    // When LoggerFactory was never injected, Log is null and the failure is lost
                    // without any trace.
                    Log?.Error(ex.Message + "\r\n" + ex.StackTrace);
                }
            });
        }

        /// <summary>
        /// Provides an implementation for a quartz job.
        /// </summary>
        /// <param name="context"></param>
        protected abstract void OnExecute(IJobExecutionContext context);

        /// <summary>
        /// Gets a dictionary with the basic component information which is needed by all jobs
        /// </summary>
        /// <returns>A dictionary containing information that is needed by most jobs for component id and version</returns>
        protected Dictionary<string, object> GetBaseJobParams()
        {
            // Both values default to empty strings until a subclass reads them from the job data,
            // so calling this before that step sends empty identifiers.
            return new Dictionary<string, object>()
            {
                {"componentId",ComponentId },
                {"componentVersion",Version }
            };
        }
    }
}
