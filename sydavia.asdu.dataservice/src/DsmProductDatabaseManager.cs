/*
 * Keeps the product matrix database in the data folder current. Reload pulls the newest copy
 * through the archive service's repositories and, when it differs, puts it in place under the
 * readers' write lock; Archive pushes a time-stamped copy of the database to the archive.
 */
using System;
using System.Configuration;
using System.Data.Common;
using System.IO;
using System.Threading;
using sydavia.asdu.common;
using sydavia.asdu.common.Interfaces;
using sydavia.cloud.common;
using sydavia.cloud.common.Enum;
using MessageHubCommon;
using Ninject;

namespace sydavia.asdu.dataservice
{
    public class DsmProductDatabaseManager : IProductMatrixMaintenance
    {
        /// <summary>
        /// Shared with every ProductMatrixReader: the database file is only replaced while no
        /// reader holds it.
        /// </summary>
        private readonly ReaderWriterLockSlim _productMatrixSync;
        private readonly IArchiveService _archiveService;
        private readonly IFileValidation _validationTools;

        [Inject]
        public Func<string, ILogger> LoggerFactory { get; set; }

        protected ILogger Log => LoggerFactory?.Invoke(GetType().Name);

        public DsmProductDatabaseManager(ReaderWriterLockSlim productMatrixSync, IArchiveService archiveService, IFileValidation validationTools)
        {
            _productMatrixSync = productMatrixSync;
            _archiveService = archiveService;
            _validationTools = validationTools;
        }

        /// <summary>
        /// The database file the ProductMatrixConnection connection string names, with
        /// |DataDirectory| standing for the data folder.
        /// </summary>
        private static string DatabaseFile
        {
            get
            {
                var builder = new DbConnectionStringBuilder
                {
                    ConnectionString = ConfigurationManager.ConnectionStrings["ProductMatrixConnection"].ConnectionString
                };
                var dataSource = (string) builder["Data Source"];
                return dataSource.StartsWith("|DataDirectory|")
                    ? Path.Combine(ASDUConstants.ASDUDataPath, dataSource.Substring("|DataDirectory|".Length).TrimStart('\\', '/'))
                    : dataSource;
            }
        }

        public RepositoryOperationResult Reload()
        {
            DbSettings.ConnectionStringInit();
            var databaseFile = DatabaseFile;
            // The newest copy is pulled beside the database; a repository never resumes onto a
            // copy left from an earlier reload.
            var downloadFile = databaseFile + ".download";
            File.Delete(downloadFile);
            _archiveService.PullFile(Path.GetFileName(databaseFile), downloadFile);

            try
            {
                if (!File.Exists(downloadFile))
                {
                    Log?.Warn($"No product matrix could be pulled; using the cached one ({databaseFile}).");
                    return File.Exists(databaseFile) ? RepositoryOperationResult.Skipped : RepositoryOperationResult.Error;
                }

                if (File.Exists(databaseFile) && _validationTools.ComputeHash(downloadFile) == _validationTools.ComputeHash(databaseFile))
                {
                    return RepositoryOperationResult.Skipped;
                }

                _productMatrixSync.EnterWriteLock();
                try
                {
                    File.Copy(downloadFile, databaseFile, true);
                    // A write-ahead log left from the replaced file must not be applied to the new one.
                    File.Delete(databaseFile + "-wal");
                    File.Delete(databaseFile + "-shm");
                }
                finally
                {
                    _productMatrixSync.ExitWriteLock();
                }
            }
            finally
            {
                File.Delete(downloadFile);
            }

            Log?.Info($"Product matrix reloaded ({databaseFile}).");
            return RepositoryOperationResult.Success;
        }

        public void Archive()
        {
            var databaseFile = DatabaseFile;
            if (!File.Exists(databaseFile))
            {
                return;
            }

            var archiveFile = Path.Combine(Path.GetDirectoryName(databaseFile) ?? "",
                $"{Path.GetFileNameWithoutExtension(databaseFile)}_archive_{DateTime.Now:yyyyMMddHHmmssfff}{Path.GetExtension(databaseFile)}");

            // The copy is taken under the read lock, so a reload cannot replace the file halfway;
            // the push itself runs without holding up the readers.
            _productMatrixSync.EnterReadLock();
            try
            {
                File.Copy(databaseFile, archiveFile);
            }
            finally
            {
                _productMatrixSync.ExitReadLock();
            }

            try
            {
                _archiveService.PushFile(archiveFile, Path.GetFileName(archiveFile));
            }
            finally
            {
                File.Delete(archiveFile);
            }
        }
    }
}
