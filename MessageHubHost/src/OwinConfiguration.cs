/*
 * Builds the OWIN pipeline that the service starts: it sets process-wide Json.NET defaults,
 * creates a Ninject kernel with the application's bindings and mounts SignalR at /signalr with
 * that kernel as its resolver.
 */
using MessageHub.Models;

using MessageHubCommon.Models;

using Microsoft.AspNet.SignalR;

using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

using Ninject;

using Owin;

namespace MessageHubHost
{
    public class OwinConfiguration
    {
        public void Configuration(IAppBuilder app)
        {
            // Replacing the global defaults makes every JsonConvert call in the process write
            // camelCase names and ISO dates, skip nulls and use no indentation.
            JsonConvert.DefaultSettings = () => new JsonSerializerSettings
            {
                DateFormatHandling = DateFormatHandling.IsoDateFormat,
                NullValueHandling = NullValueHandling.Ignore,
                Formatting = Formatting.None,
                ContractResolver = new CamelCasePropertyNamesContractResolver()
            };

            // A new kernel is built on every web app start, so a restart after a configuration
            // change also gets a new registry.
            var kernel = new StandardKernel();
            ConfigureKernel(kernel);

            var hubConfiguration = new HubConfiguration
                                   {
                                       Resolver = new NinjectSignalRDependencyResolver(kernel)
                                   };

            app.MapSignalR("/signalr", hubConfiguration);
        }

        private static void ConfigureKernel(IKernel kernel)
        {
            // Singleton scope gives every consumer in this kernel one shared discovery registry.
            kernel.Bind<IServiceRegistry<ServiceDiscoveryInfo>>().To<DiscoveryServiceRegistry>().InSingletonScope();
        }
    }
}
