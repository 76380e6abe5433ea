/*
 * Lets Quartz create each fired job through the Ninject kernel, so a job class gets its
 * constructor dependencies from the same container as the rest of the service.
 */
using Ninject;
using Quartz;
using Quartz.Spi;

namespace sydavia.scheduler.servicehost
{
    /// <seealso cref="Quartz.Simpl.SimpleJobFactory" />
    public class NinjectJobFactory : Quartz.Simpl.SimpleJobFactory
    {
        private readonly IKernel _kernel;

        public NinjectJobFactory(IKernel kernel)
        {
            _kernel = kernel;
        }

        public override IJob NewJob(TriggerFiredBundle bundle, IScheduler scheduler)
        {
            try
            {
                return (IJob) _kernel.Get(bundle.JobDetail.JobType);
            }
            catch (System.Exception e)
            {
                // Any resolution or cast failure is rethrown with the job key, so the scheduler
                // reports which job could not be built.
                throw new SchedulerException(
                    $"Problem while instantiating job '{bundle.JobDetail.Key}' from the NinjectJobFactory.", e);
            }
        }
    }
}
