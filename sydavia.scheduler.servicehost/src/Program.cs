using System;
using System.Collections.Generic;
using System.IO;
using Topshelf;
using Topshelf.HostConfigurators;
using Topshelf.ServiceConfigurators;

namespace sydavia.scheduler.servicehost
{
    internal class Program
    {
        public static int Main(params string[] args)
        {
            CheckArgs(args);

            // The Topshelf exit code is returned as the process exit code.
            int returnValue = (int) HostFactory.Run(x =>
            {
                // Start and stop may take up to two minutes, covering database creation, agent
                // startup and scheduler shutdown.
                x.SetStartTimeout(TimeSpan.FromSeconds(120)); 
                x.SetStopTimeout(TimeSpan.FromSeconds(120)); 

                x.Service<ServiceClass>();
                x.RunAsLocalSystem();

                x.StartAutomatically();

                x.SetDescription("SYDAVIA Software Manager ");
                x.SetDisplayName("SYDAVIA Software Manager ");
                x.SetServiceName("dexissoftwaremanager");

                // The production switch is handled by CheckArgs; Topshelf reads "-prodAWS" as a
                // definition and rejects it unless it is declared.
                x.AddCommandLineDefinition("prodAWS", value => { });

                // Exceptions raised inside the host are only written to the console (Topshelf 3
                // has no OnException, so the domain's unhandled exceptions are taken).
                AppDomain.CurrentDomain.UnhandledException += (s, e) => OnException((Exception) e.ExceptionObject);
            });

            return returnValue;
        }

        private static void OnException(Exception e)
        {
            Console.WriteLine(e);
        }

        private static void CheckArgs(IEnumerable<string> args)
        {
            foreach (var arg in args)
            {
                switch (arg)
                {
                    case "-prodAWS":
                        // Runs before the host starts, so the development configuration file is
                        // gone before any service code reads it; any other argument is ignored
                        // here.
                        File.Delete(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DevelopmentConfiguration.ini"));
                        break;
                }
            }
        }
        
    }
}
