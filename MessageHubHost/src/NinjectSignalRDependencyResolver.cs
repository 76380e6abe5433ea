/*
 * Lets SignalR resolve services from a Ninject kernel first and fall back to SignalR's own default
 * registrations.
 */
using System.Linq;

using Microsoft.AspNet.SignalR;

using Ninject;

namespace MessageHubHost
{
    internal class NinjectSignalRDependencyResolver : DefaultDependencyResolver
    {
        private readonly IKernel _kernel;

        public NinjectSignalRDependencyResolver(IKernel kernel)
        {
            _kernel = kernel;
        }

        public override object GetService(System.Type serviceType)
        {
            // TryGet yields null for a type the kernel cannot resolve, which sends the request on
            // to the built-in resolver.
            return ResolutionExtensions.TryGet(_kernel, serviceType)
                   ?? base.GetService(serviceType);
        }

        public override System.Collections.Generic.IEnumerable<object> GetServices(System.Type serviceType)
        {
            // Kernel instances come first, followed by any that the default resolver holds for the
            // same type.
            return ResolutionExtensions.GetAll(_kernel, serviceType)
                .Concat(base.GetServices(serviceType));
        }
    }
}
