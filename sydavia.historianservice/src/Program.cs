/*
 * Runs as a Topshelf Windows service whose start builds a Ninject kernel, binds a singleton
 * SignalR message client factory and a singleton HistorianServerAgent, and resolves that agent,
 * while stop disposes the kernel.
 */
using sydavia.historian;
using Ninject;
using Ninject.Parameters;
using System;
using Topshelf;

namespace sydavia.historianservice
{
    class Program
    {
        public static int Main()
        {
            // The enum exit code from Run is cast so the process returns it.
            return (int)HostFactory.Run(x =>
            {
                x.SetStartTimeout(TimeSpan.FromSeconds(120));
                x.SetStopTimeout(TimeSpan.FromSeconds(120));

                x.Service<ServiceClass>();

                x.RunAsLocalSystem();
                x.StartAutomatically();

                x.SetDescription("SYDAVIA Event Manager");
                x.SetDisplayName("SYDAVIA Event Manager");
                x.SetServiceName("dexiseventmanager");
            });
        }
    }

    public class ServiceClass : ServiceControl
    {
        private StandardKernel _kernel;

        public bool Start(HostControl hostControl)
        {
            _kernel = new StandardKernel();
            // Bindings must be registered before the agent is resolved below, because the agent's
            // dependencies come from them.
            this.ConfigureKernel();

            //Server Agents
            _kernel.Get<HistorianServerAgent>();

            return true;
        }

        public bool Stop(HostControl hostControl)
        {
            // The null check lets Stop run even when Start never created a kernel.
            _kernel?.Dispose();
            _kernel = null;
            
            return true;
        }

        private void ConfigureKernel()
        {
            this._kernel.Bind<MessageHubAgent.Messaging.IMessageClientFactory>().To<MessageHubAgent.Messaging.SignalRMessageClientFactory>().InSingletonScope();

            // The agent's string constructor parameter receives "HistorianServerAgent".
            this._kernel.Bind<HistorianServerAgent>().ToSelf().InSingletonScope().WithConstructorArgument(typeof(string), "HistorianServerAgent");
        }
    }
}
