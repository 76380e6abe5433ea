using System;
using System.IO;
using System.Threading.Tasks;
using sydavia.asdu.common.Interfaces;
using sydavia.cloud.common.Configurations;
using MessageHubCommon;
using Ninject;
using Quartz;

namespace sydavia.asdu.jobs
{
    public class CentralizedRepositoryArchiveJob : IJob
    {
        private readonly ISchedulerConfigurationService _config;
        private readonly IProductMatrixMaintenance _productMatrixMaintenance;
        private readonly Func<IProductMatrixReader> _readerFactory;
        private readonly IIotConfiguration _iotConfiguration;

        /// <summary>
        /// Gets/sets the factory to produce loggers.
        /// </summary>
        [Inject]
        public Func<string, ILogger> LoggerFactory { get; set; }

        /// <summary>
        /// Access to the logger
        /// </summary>
        protected ILogger Log => LoggerFactory?.Invoke(GetType().Name);

        private readonly IArchiveService _archiveService;

        public CentralizedRepositoryArchiveJob(ISchedulerConfigurationService config, IProductMatrixMaintenance productMatrixMaintenance, Func<IProductMatrixReader> readerFactory, IArchiveService archiveService, IIotConfiguration iotConfiguration)
        {
            _config=config;
            _productMatrixMaintenance=productMatrixMaintenance;
            _readerFactory=readerFactory;
            _archiveService=archiveService;
            _iotConfiguration=iotConfiguration;
        }

        /// <summary>
        /// Executes the job in a thread wait context.
        /// </summary>
        /// <param name="context">Provides context to the job.</param>
        public async Task Execute(IJobExecutionContext context)
        {
            await Task.Run(() =>
            {
                // Archiving happens only in BellaroOxygen or BellaroVentus mode; in any other mode the job
                // does nothing.
                if (_config.DownloadConfiguration.Mode!=OperationMode.BellaroOxygen&&
                    _config.DownloadConfiguration.Mode!=OperationMode.BellaroVentus)
                {
                    return;
                }

                var jobData = context.MergedJobDataMap;
                // The hourly run carries no component (Quartz 3's GetString throws for a missing key).
                jobData.TryGetString("componentId", out var componentId);
                jobData.TryGetString("componentVersion", out var version);

                try
                {
                    // With a component id, only that version's file is pushed; with none, the
                    // whole repository is synced.
                    if (!string.IsNullOrWhiteSpace(componentId))
                    {
                        UpdateSingleComponentVersion(componentId,version);
                    }
                    else
                    {
                        UpdateEntireOfflineRepository();
                    }
                }
                catch (Exception ex)
                {
                    Log.Error($"Error copying to central repository:  {ex}");
                }

            });
        }

        private void UpdateSingleComponentVersion(string componentId, string version)
        {
            using (var reader =_readerFactory())
            {
                //do the single archive case (e.g. new version arrived)
                var relativePath = reader.GetFileLocation(componentId, version);
                // GetFileLocation returns a path relative to the download location, and the same
                // relative path is used as the target in the repository.
                var absPath = Path.Combine(_config.DownloadConfiguration.DownloadLocation, relativePath);
                _archiveService.PushFile(absPath, relativePath);
            }
        }

        private void UpdateEntireOfflineRepository() 
        {
            // Only in BellaroOxygen mode are the product matrix and the app data configuration archived;
            // BellaroVentus pushes files only.
            if (_config.DownloadConfiguration.Mode==OperationMode.BellaroOxygen)
            {
                _productMatrixMaintenance.Archive(); //this causes edge to talk with the cloud and update the product matrix on the content server. if trusted.
            }

            if (_config.DownloadConfiguration.Mode==OperationMode.BellaroOxygen)
            {
                _iotConfiguration.ArchiveAppDataConfig();
            }

            //push down the entire offline library to the server typically (e.g. delta/partition update).  Closed network partition/delta update artifacts were created using this too.  
            //needs to just be downloaded asdu content folder contents.
            _archiveService.PushDirectory(_config.DownloadConfiguration.DownloadLocation,string.Empty, true, IsComponentVersionDownloadedFile);
        }

        /// <summary>
        /// A new reader is opened for each file visited, so large directories open many readers.
        /// </summary>
        private bool IsComponentVersionDownloadedFile(string filePath)
        {
            using (var reader=_readerFactory())
            {
                //gets the relative path and removes the leading separator (\ or /) since the file system returns it but the relative path does not start with one
                var relPath =filePath.Substring(_config.DownloadConfiguration.DownloadLocation.Length).TrimStart('\\', '/');
                return reader.IsComponentVersionFile(relPath);
            }
        }
    }
}
