/*
 * Runs the SignalR web application as a service: Start hosts the OWIN pipeline at the configured
 * URI and, when auto-assignment is on, retries on the next port after a start-up failure, while
 * Stop disposes the host. A hub configuration callback restarts the host by calling Stop and then
 * Start with the stored host control.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;

using MessageHub.Hubs;

using MessageHubCommon.Settings;

using Microsoft.Owin.Hosting;

using Topshelf;

using IDisposable = System.IDisposable;

namespace MessageHubHost
{
    public class MessageService : ServiceControl
    {
        private IDisposable _webApplication;
        private HostControl _hostControl;

        public bool Start(HostControl hostControl)
        {
            _hostControl = hostControl;
            MessageHub.Hubs.MessageHub.OnConfigChanged = ConfigurationChanged;

            // The first attempt plus nine retries gives ten tries, so a StartUri on port 8080 is
            // tried up to port 8089 before Start returns false.
            int retriesLeft = 9;
            var serverConfiguration = new ServerConfiguration { LastStarted = DateTime.Now.ToString(CultureInfo.InvariantCulture) };
            string url = serverConfiguration.StartUri;

            do
            {
                try
                {
                    Trace.WriteLine("Starting Service");
                    _webApplication = WebApp.Start<OwinConfiguration>(url);

                    if (!serverConfiguration.AutoAssignPortOnError)
                    {
                        return true;
                    }

                    // Once a probed port binds, the configuration stores the working URL and
                    // auto-assignment is switched off.
                    serverConfiguration.AutoAssignPortOnError = false;
                    serverConfiguration.StartUri = url;

                    return true;
                }
                catch (TargetInvocationException)
                {
                    // Without auto-assignment a start failure is rethrown, so it leaves Start as
                    // an exception rather than as false.
                    if (!serverConfiguration.AutoAssignPortOnError)
                    {
                        throw;
                    }

                    var tempUri = new UriBuilder(new Uri(url));
                    tempUri.Port += 1;
                    url = tempUri.Uri.ToString();
                }
            }
            while (retriesLeft-- > 0);
            return false;
        }

        public bool Stop(HostControl hostControl)
        {
            _webApplication?.Dispose();
            _webApplication = null;
            return true;
        }

        private void ConfigurationChanged()
        {
            Stop(_hostControl);
            Start(_hostControl);
        }
    }
}
