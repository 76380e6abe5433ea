/*
 * Hosts the scheduler as a Topshelf service. Start builds a Ninject kernel, removes a legacy
 * settings folder, creates the SQLite task store from an embedded script if it is missing, and
 * binds every service. It then starts the historian publisher, the hub agents and the tray
 * application. Repository bindings depend on the operation mode read from the configuration
 * service, so that service is bound before the mode is read. The Quartz scheduler is built only
 * when IScheduler is first resolved, from quartz.config plus a connection string fixed in code.
 * CustomCommand relies on the kernel and agents that Start stores; Stop stops the publisher and
 * disposes the kernel.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using sydavia.asdu.common;
using sydavia.asdu.common.Interfaces;
using sydavia.asdu.common.Security;
using sydavia.asdu.dataservice;
using sydavia.asdu.installation;
using sydavia.aws.s3;
using sydavia.cloud.common;
using sydavia.cloud.common.Configurations;
using sydavia.bellaro.dam;
using sydavia.filesystem.serviceprovider;
using sydavia.historianclient;
using sydavia.scheduler.common;
using MessageHubAgent.Messaging;
using MessageHubCommon;
using Ninject;
using Ninject.Extensions.Conventions;
using Quartz;
using Quartz.Impl;
using Quartz.Impl.Matchers;
using Quartz.Util;
using Topshelf;

namespace sydavia.scheduler.servicehost
{
    public class ServiceClass : ServiceControl, ServiceCustomCommand
    {
        /// <summary>
        /// Manifest resource name of the schema script; if it does not match an embedded resource,
        /// CreateTaskDatabase returns without creating the store and without error.
        /// </summary>
        private const string SchedulerTaskDatabaseScript = @"sydavia.scheduler.servicehost.tables_sqlite.sql";
        /// <summary>
        /// An existing file with this name skips schema creation entirely, so a different name
        /// yields a fresh store built from the script.
        /// </summary>
        private const string SchedulerTaskDatabase = "SchedulerTaskStore-1.4.0.db";
        /// <summary>
        /// Ends with a backslash because the connection string below appends the file name
        /// directly, without Path.Combine.
        /// </summary>
        private static readonly string SchedulerDataPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"SYDAVIA Imaging\Software Manager\data\");
        private static readonly string SchedulerTaskConnection =
            $@"Data Source={SchedulerDataPath}{SchedulerTaskDatabase};Version=3;";
        /// <summary>
        /// Null until Start runs, which is why CustomCommand checks it before use.
        /// </summary>
        private IEnumerable<ISchedulerHubAgent> _hubAgents;
        private StandardKernel _kernel;

        /// <summary>
        /// Order matters: the database must exist before anything can build the Quartz store, and
        /// ConfigureKernel must run before any Get call. Returning true tells Topshelf the service
        /// started.
        /// </summary>
        public bool Start(HostControl hostControl)
        {

            _kernel = new StandardKernel();
            // Failures here are swallowed, so a locked or inaccessible legacy folder never stops
            // the service from starting.
            CleanupOldConfigurations();

            CreateTaskDatabase();
            ConfigureKernel(_kernel);

            _kernel.Get<IHistorianPublisher>().Start();

            // The agent bindings are singletons, so enumerating this sequence again later yields
            // the same started instances.
            _hubAgents = _kernel.GetAll<ISchedulerHubAgent>();
            foreach (var agent in _hubAgents)
            {
                agent.Start();
            }

            _kernel.Get<IShellHelper>().StartSysTrayApplication(); 

            return true;
        }

        /// <summary>
        /// Removes the legacy scheduler settings folder from ProgramData.
        /// </summary>
        private static void CleanupOldConfigurations()
        {
            try
            {
                var legacySchedulerSettings =
                    Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"SYDAVIA Imaging\Scheduler");
                var legacyDirectory = new DirectoryInfo(legacySchedulerSettings);
                if (legacyDirectory.Exists)
                {
                    // Recursive delete, removing the whole legacy tree with its contents.
                    legacyDirectory.Delete(true);
                }
            }
            catch
            {
            }
        }

        private static void CreateTaskDatabase()
        {
            var databasePath = SchedulerDataPath;
            if (!Directory.Exists(databasePath))
            {
                Directory.CreateDirectory(databasePath);
            }

            // Schema creation runs only once; an existing file is never altered, even if the
            // script changes.
            if (File.Exists(Path.Combine(databasePath, SchedulerTaskDatabase)))
            {
                return;
            }

            using (var resourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(SchedulerTaskDatabaseScript))
            {
                if (resourceStream == null)
                {
                    return;
                }

                using (var reader = new StreamReader(resourceStream))
                {
                    var sql = reader.ReadToEnd();

                    var sqlite = new SQLiteConnection(SchedulerTaskConnection);
                    sqlite.Open();

                    // The whole script runs through one ExecuteNonQuery call, so it may contain
                    // several statements.
                    var command = new SQLiteCommand(sql, sqlite);
                    command.ExecuteNonQuery();
                    sqlite.Close();
                }
            }
        }

        /// <summary>
        /// The publisher is stopped before the kernel is disposed, because disposal tears down the
        /// singleton instances, including that publisher.
        /// </summary>
        public bool Stop(HostControl hostControl)
        {
            _kernel.Get<IHistorianPublisher>().Stop();
            _kernel?.Dispose(true);
            return true;
        }

        private static void ConfigureKernel(IKernel kernel)
        {
            // The literal is passed as a constructor argument of the singleton publisher.
            kernel.Bind<IHistorianPublisher>().To<HistorianPublisher>().InSingletonScope()
                .WithConstructorArgument(@"HistorianPublisher");
            kernel.Bind<ISchedulerConfigurationService>().To<IniSchedulerConfigurationService>().InSingletonScope();
            // Resolved on each request without a scope; the value is null when the configuration
            // has no download section.
            kernel.Bind<DownloadConfiguration>().ToMethod(GetDownloadConfig);
            kernel.Bind<IFileValidation>().To<FileValidationTools>();
            kernel.Bind<IInstaller>().To<Installer>().InTransientScope();
            kernel.Bind<IInstallChecker>().To<InstallChecker>().InTransientScope();

            // Directory of the running assembly, scanned below for hub agent classes.
            var workspace = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // Resolves the configuration service, so it must run after that service is bound
            // above.
            BindRepositoryServiceProviders(kernel);

            kernel.Bind<IIotConfiguration>().To<IotConfigurationManager>().InSingletonScope();
            kernel.Bind<IMessageClientFactory>().To<SignalRMessageClientFactory>().InSingletonScope();
            // Bound without a scope, so each resolution runs CreateScheduler and blocks on its
            // result.
            kernel.Bind<IScheduler>().ToMethod(x => CreateScheduler(kernel).Result);
            kernel.Bind<IJobScheduler>().To<JobScheduler>().InSingletonScope();

            // Every class in the assemblies of the executable's folder that implements
            // ISchedulerHubAgent is bound to all its interfaces as a singleton; this is what
            // GetAll in Start returns.
            kernel.Bind(c => c.FromAssembliesInPath(workspace).SelectAllClasses().InheritedFrom<ISchedulerHubAgent>()
                .BindAllInterfaces().Configure(b => b.InSingletonScope()));

            // Logger factory: each call creates a new Logger named by its argument, such as
            // "Control" in CustomCommand.
            kernel.Bind<Func<string, ILogger>>().ToMethod(s => name => new Logger(name));

            // One lock instance is shared by every consumer that resolves it, including each
            // reader created by the factory below.
            kernel.Bind<ReaderWriterLockSlim>().ToSelf().InSingletonScope();
            kernel.Bind<IProductMatrixMaintenance>().To<DsmProductDatabaseManager>().InSingletonScope();
            // Each call of the resolved delegate creates a new reader, but all readers share the
            // singleton lock.
            kernel.Bind<Func<IProductMatrixReader>>().ToMethod(x =>
                () => new ProductMatrixReader(x.Kernel.Get<ReaderWriterLockSlim>())
            );

            kernel.Bind<IShellHelper>().To<ShellExecuteUtilityHelper>();
        }

        private static void BindRepositoryServiceProviders(IKernel kernel)
        {
            // The mode is read once while the kernel is configured, so a change takes effect only
            // after the service restarts.
            switch (kernel.Get<ISchedulerConfigurationService>().DownloadConfiguration.Mode)
            {
                case OperationMode.Bellaro40:

                    // Several implementations are bound to one interface and told apart by the
                    // injected Priority property; in BellaroVentus the two local repositories get
                    // 0 and 1 and the remote ones 2 and 3.
                    kernel.Bind<IPullRepository>().To<BellaroDamAssetRepository>().WithPropertyValue(nameof(IRepository.Priority), c => 0);
                    kernel.Bind<IPullRepository>().To<S3ObjectRepository>().WithPropertyValue(nameof(IRepository.Priority), c => 1);
                    kernel.Bind<IDownloader>().To<FileDownloader>();

                    break;

                case OperationMode.BellaroOxygen:

                    kernel.Bind<IPushRepository>().To<SystemIoRepository>().WithPropertyValue(nameof(IRepository.Priority), c => 0);
                    kernel.Bind<IPushRepository>().To<UserModeSystemIoRepository>().WithPropertyValue(nameof(IRepository.Priority), c => 1);
                    kernel.Bind<IPullRepository>().To<BellaroDamAssetRepository>().WithPropertyValue(nameof(IRepository.Priority), c => 0);
                    kernel.Bind<IPullRepository>().To<S3ObjectRepository>().WithPropertyValue(nameof(IRepository.Priority), c => 1);
                    kernel.Bind<IDownloader>().To<FileDownloader>();

                    break;

                case OperationMode.Envision40:
                    kernel.Bind<IPullRepository>().To<SystemIoRepository>().WithPropertyValue(nameof(IRepository.Priority), c => 0);
                    kernel.Bind<IPullRepository>().To<UserModeSystemIoRepository>().WithPropertyValue(nameof(IRepository.Priority), c => 1);
                    kernel.Bind<IDownloader>().To<FileDownloader>();

                    break;

                case OperationMode.BellaroVentus:
                    // In this mode each local repository serves both pull and push requests
                    // through a single binding.
                    kernel.Bind<IPullRepository, IPushRepository>().To<SystemIoRepository>().WithPropertyValue(nameof(IRepository.Priority), c => 0);
                    kernel.Bind<IPullRepository, IPushRepository>().To<UserModeSystemIoRepository>().WithPropertyValue(nameof(IRepository.Priority), c => 1);
                    kernel.Bind<IPullRepository>().To<BellaroDamAssetRepository>().WithPropertyValue(nameof(IRepository.Priority), c => 2);
                    kernel.Bind<IPullRepository>().To<S3ObjectRepository>().WithPropertyValue(nameof(IRepository.Priority), c => 3);
                    kernel.Bind<IDownloader>().To<FileDownloader>();

                    break;
                default:
                    // An unrecognised mode throws out of Start, so the service does not start.
                    throw new ArgumentOutOfRangeException();
            }

            // Bound after the switch, so every mode gets the same archive service over whichever
            // repositories were bound.
            kernel.Bind<IArchiveService>().To<MultiRepositoryArchiveService>().InSingletonScope();
        }

        private static DownloadConfiguration GetDownloadConfig(Ninject.Activation.IContext context)
        {
            // Yields null instead of throwing when the configuration has no download section.
            return context.Kernel.Get<ISchedulerConfigurationService>().DownloadConfiguration?.DownloadSettings;
        }

        /// <summary>
        /// The connection string is added first, and any quartz.config line with that key is
        /// skipped, so the store always points at the database created by CreateTaskDatabase.
        /// </summary>
        private static async Task<IScheduler> CreateScheduler(IKernel kernel)
        {
            var properties = new System.Collections.Specialized.NameValueCollection
            {
                ["quartz.dataSource.SchedulerTaskStore.connectionString"] = SchedulerTaskConnection ?? ""
            };
            var location = Assembly.GetEntryAssembly()?.Location;
            if (location != null)
            {
                var quartzConfigDirectory = new FileInfo(location).DirectoryName;
                if (quartzConfigDirectory != null)
                {
                    // quartz.config is read from the entry executable's folder; a missing file
                    // throws out of the scheduler binding.
                    var quartzLines = File.ReadAllLines(Path.Combine(quartzConfigDirectory, "quartz.config"));
                    foreach (var line in quartzLines)
                    {
                        if (line.Trim().StartsWith("quartz.dataSource.SchedulerTaskStore.connectionString"))
                            continue;

                        // Splits at the first '=': "quartz.threadPool.threadCount = 5" gives key
                        // "quartz.threadPool.threadCount" and value "5", and "key=" gives an empty
                        // value. Lines without '=', such as blank lines, are skipped.
                        var splitIndex = line.IndexOf('=');
                        if (splitIndex < 0)
                            continue;

                        var key = line.Substring(0, splitIndex);
                        var value = splitIndex + 1 >= line.Length ? "" : line.Substring(splitIndex + 1);
                        // NameValueCollection.Add appends to an existing key, so a key listed
                        // twice ends up with both values joined by a comma.
                        properties.Add(key.Trim(), value.Trim());
                    }
                }
            }

            var schedulerFactory = new StdSchedulerFactory(properties);
            var scheduler = await schedulerFactory.GetScheduler();

            // Replaces the default job factory so jobs are created by the kernel rather than
            // through parameterless constructors.
            scheduler.JobFactory = new NinjectJobFactory(kernel);

            return scheduler;
        }

        
        /// <summary>
        /// This is a way for the Software Manager UI to request job execution.
        /// </summary>
        /// <param name="hostControl"></param>
        /// <param name="command"></param>
        public void CustomCommand(HostControl hostControl, int command)
        {
            switch (command)
            {
                // 200 asks every hub agent to trigger its jobs at once.
                case 200: 
                    // All jobs immediately.
                    if (_hubAgents != null)
                        foreach (var agent in _hubAgents)
                        {
                            agent.TriggerJobs();
                        }

                    break;
                // 201 writes the full job schedule to the log as one Info entry.
                case 201: 
                    // Log the Scheduled Jobs
                    var logger = _kernel.Get<Func<string, ILogger>>()("Control");
                    // Resolved through the binding that builds the scheduler from quartz.config.
                    var scheduler = _kernel.Get<IScheduler>();
                    var sb = new StringBuilder("---Job Schedule---\r\n");
                    // The async Quartz calls are blocked on with Result. Each job gets one line,
                    // followed by its data map entries and triggers, indented by two spaces.
                    foreach (var jobKey in scheduler.GetJobKeys(GroupMatcher<JobKey>.AnyGroup()).Result)
                    {
                        var job = scheduler.GetJobDetail(jobKey).Result;
                        sb.AppendLine($"Job Name:{job.Key.Name} Group:{job.Key.Group} Type:{job.JobType} Description:{job.Description}");
                        foreach (var key in job.JobDataMap.Keys)
                        {
                            sb.AppendLine($"  {key}={job.JobDataMap[key]}");
                        }
                        foreach (var trigger in scheduler.GetTriggersOfJob(jobKey).Result)
                        {
                            // A trigger with no further fire time prints an empty value.
                            sb.AppendLine($"  Trigger next fire UTC:{trigger.GetNextFireTimeUtc()}, Description:{trigger.Description}");
                        }
                    }
                    logger.Info(sb.ToString());

                    break;
                default:

                    // Commands 202-299 are passed on to the hub agents.
                    if (command < 202 || command >= 300 || _hubAgents == null)
                        return;

                    foreach (var agent in _hubAgents)
                    {
                        agent.TriggerJobsSpecial(command);
                    }

                    break;
            }
        }
    }
}
