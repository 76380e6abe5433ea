using System;
using sydavia.asdu.common.Interfaces;
using MessageHubCommon;
using Ninject;
using Quartz;

namespace sydavia.asdu.jobs
{
    /// <summary>
    /// A stand-alone Quartz job that registers app data with the IoT service; it does not derive
    /// from ASDUJob.
    /// </summary>
    public class IoTAppDataRegisterJob:IJob
    {
        /// <summary>
        /// Gets/sets the factory to produce loggers.
        /// </summary>
        [Inject]
        public Func<string, ILogger> LoggerFactory { get; set; }

        /// <summary>
        /// Access to the logger
        /// </summary>
        private ILogger Log => LoggerFactory?.Invoke(GetType().Name);

        private readonly IIotConfiguration _config;

        public IoTAppDataRegisterJob(IIotConfiguration config)
        {
            _config=config;
        }

        /// <summary>
        /// Executes the job in a thread wait context.
        /// </summary>
        /// <param name="context">Provides context to the job.</param>
        public async System.Threading.Tasks.Task Execute(IJobExecutionContext context)
        {
            await System.Threading.Tasks.Task.Run(() =>
            {                
                try
                {
                    Log?.Debug("Registering DSM AppData");
                    // Failures are logged and not rethrown, so Quartz always sees this run as
                    // successful.
                    _config.RegisterWithIot();
                }
                catch (Exception ex)
                {
                    Log?.Error($@"{ex.Message}{Environment.NewLine}{ex.StackTrace}");
                }

            });
        }
    }
}
