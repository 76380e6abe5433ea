/*
 * Hands MessageService to Topshelf, which runs it as an automatically started service under the
 * LocalSystem account and returns Topshelf's exit code as the process result.
 */
using System;

using Topshelf;

namespace MessageHubHost
{
    internal class Program
    {
        public static int Main()
        {
            return (int)HostFactory.Run(x =>
                                        {
                                            // Start and stop may each take up to two minutes,
                                            // which leaves room for Start's port retries.
                                            x.SetStartTimeout(TimeSpan.FromSeconds(120));
                                            x.SetStopTimeout(TimeSpan.FromSeconds(120));

                                            x.Service<MessageService>();
                                            x.RunAsLocalSystem();
                                            x.StartAutomatically();

                                            x.SetDescription("SYDAVIA Message Hub");
                                            x.SetDisplayName("SYDAVIA Message Hub");
                                            x.SetServiceName("SYDAVIAMessageHub");
                                        });
        }
    }
}
