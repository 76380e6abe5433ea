/*
 * Copies files between a local path and the share folder set in the download configuration,
 * reporting whole-percent progress while bytes are copied. Each file on the share can have a
 * sidecar text file named after it with ".hash" appended, which holds its hash. Pull hands that
 * stored hash to the caller, who decides whether the copy should go ahead. Push compares it with
 * the caller's hash to skip unchanged files, and rewrites it only after a copy finishes. Both
 * directions share one buffered copy loop, and both turn any exception into an Error result
 * reported through the caller's error callback.
 */
using System;
using System.IO;
using sydavia.asdu.common.Interfaces;
using sydavia.asdu.contract.v1;
using sydavia.cloud.common;
using sydavia.cloud.common.Configurations;
using sydavia.cloud.common.Enum;
using sydavia.filesystem.serviceprovider.Properties;
using sydavia.scheduler.common;
using Resources = sydavia.filesystem.serviceprovider.Properties.Resources;

namespace sydavia.filesystem.serviceprovider
{
    public class SystemIoRepository : IPullRepository, IPushRepository
    {
        /// <summary>
        /// Supplies NetworkShare, the root folder against which every source and destination name
        /// is combined.
        /// </summary>
        private readonly DownloadConfiguration _config;
        private const string Name = "Internal transfer service";

        public SystemIoRepository(DownloadConfiguration config)
        {
            _config = config;
        }
        /// <summary>
        /// Reads the sidecar "&lt;path&gt;.hash" text; returns null when no sidecar exists, so
        /// callers see a missing hash as null rather than an exception.
        /// </summary>
        private static string GetHash(string remoteFilePath)
        {
            var hashFileName = remoteFilePath + ".hash";
            if (!File.Exists(hashFileName))
                return null;
            return File.ReadAllText(hashFileName);
        }

        public RepositoryOperationResult Pull(string sourceName, string destinationFilePath, Func<bool> isCancellationRequested,
            Action<int, string> onStatus, Action<string, string> onError, Func<string, bool> proceedWithTransfer)
        {
            // Source name is relative to the share root.
            var filename = Path.Combine(_config.NetworkShare, sourceName);
            try
            {
                if (!File.Exists(filename))
                    throw new RepositoryException(Resources.FileRetriever_Download_Error_downloading_file,
                        Resources.Downloader_Download_Unable_to_find_networkshare,
                        RepositoryOperationResult.SourceNotReachable);

                // The caller gets the share's stored hash, or null when there is none, and
                // returning false ends the call as Skipped before any output file is created.
                if (!proceedWithTransfer.Invoke(GetHash(filename)))
                {
                    return RepositoryOperationResult.Skipped;
                }

                // FileMode.Create truncates any existing destination, so the copy always starts
                // from byte zero.
                using (var inFileStream = File.OpenRead(filename))
                using (var outFileStream = new FileStream(destinationFilePath, FileMode.Create,
                    FileAccess.Write, FileShare.None))
                {
                    CopyStreamWithProgress(inFileStream, outFileStream,
                        percent =>
                        {
                            onStatus(percent, $"{percent}% \"{sourceName}\" using {Name}");
                        },
                        isCancellationRequested);
                }

                return RepositoryOperationResult.Success;
            }
            catch (Exception ex)
            {
                // Every failure lands here, including a missing source and cancellation (thrown
                // from the copy loop), and is reported as Error rather than rethrown.
                onError(Resources.FileRetriever_Download_Error_downloading_file,
                    $"{Resources.Downloader_Download_Unable_to_find_networkshare}{Environment.NewLine}{ex}");
                return RepositoryOperationResult.Error;
            }
        }

        public int Priority { get; set; }

        public RepositoryOperationResult Push(string sourceFilePath, string destinationName, string hash, Action<int, string> onStatus, Action<string, Exception> onError)
        {
            FileInfo destinationFile = null;
            try
            {
                // A missing share root is a plain result, not an exception, so onError is not
                // called for it.
                if (!Directory.Exists(_config.NetworkShare))
                    return RepositoryOperationResult.SourceNotReachable;

                destinationFile = new FileInfo(Path.Combine(_config.NetworkShare, destinationName));
                // Ordinal equality with the stored sidecar means the share already holds this
                // content; two nulls also compare equal.
                if (string.CompareOrdinal(GetHash(destinationFile.FullName), hash) == 0)
                {
                    return RepositoryOperationResult.Skipped;
                }

                using (var inFileStream = File.OpenRead(sourceFilePath))
                {
                    // Creates any missing subfolders implied by destinationName before the output
                    // stream is opened.
                    destinationFile.Directory?.Create();
                    using (var outFileStream = new FileStream(destinationFile.FullName, FileMode.Create,
                        FileAccess.Write, FileShare.None))
                    {
                        CopyStreamWithProgress(inFileStream, outFileStream,
                            percent =>
                            {
                                onStatus(percent, $"{percent}% \"{sourceFilePath}\" using {Name}");
                            },
                            () => { return false; });
                    }
                }

                // Written only after the copy completes, so a failed copy never records the new
                // hash and a later Push will retry.
                File.WriteAllText(destinationFile + ".hash", hash);

                return RepositoryOperationResult.Success;
            }
            catch (Exception ex)
            {
                onError?.Invoke("Error pushing file: \"" + sourceFilePath + "\" to \"" + destinationFile?.FullName + "\"", ex);
            }

            return RepositoryOperationResult.Error;
        }

        /// <summary>
        /// Copies in 4096-byte chunks and calls progress only when the whole percentage changes.
        /// For a 10000-byte source, the first chunk gives (int)(4096/10000*100) = 40, then 81, then
        /// 100.
        /// </summary>
        private static void CopyStreamWithProgress(Stream source, Stream destination, Action<int> progress,
            Func<bool> isCancellationRequested)
        {
            var buffer = new byte[4096];
            var totalSize = source.Length;
            var totalWritten = destination.Length;
            // Both streams start at the destination's current length, so bytes already in the
            // destination are not copied again.
            source.Position = destination.Position = totalWritten;

            int read;
            int lastPercent = -1;
            while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
            {
                // Checked once per chunk; the bare exception unwinds to the caller's catch block,
                // which reports it as an error.
                if (isCancellationRequested())
                    throw new Exception();
                totalWritten += read;
                destination.Write(buffer, 0, read);
                int percent = (int)((totalWritten / (double)totalSize) * 100);
                if (lastPercent != percent)
                {
                    lastPercent = percent;
                    progress(lastPercent);
                }
            }
        }
    }
}
