/*
 * Pulls one file, named by a source, through a product-matrix lookup that supplies a download URI
 * and two hashes. These values are kept in instance properties that the later download, validation
 * and progress steps read, so GetLocationInformation must run first in each Pull. Pull either
 * reuses a local .zip that already validates, or downloads into a .part file with up to four
 * attempts, validates it, commits it as .zip and extracts it. It then moves the result to the
 * destination path. The caller steers it through callbacks for the transfer decision, cancellation
 * polling, status with percent, and errors.
 */
using sydavia.asdu.common.Interfaces;
using sydavia.cloud.common;
using sydavia.cloud.common.Enum;
using sydavia.bellaro.dam.Properties;
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Threading;

namespace sydavia.bellaro.dam
{
    public sealed class BellaroDamAssetRepository : IPullRepository
    {
        private const string Name = "Valrelor DAM (Acquia/Widen) services";

        /// <summary>
        /// Bytes requested per read from the response stream; the last read of a body can return
        /// fewer.
        /// </summary>
        private const int PayloadSize = 8192;

        private readonly IFileValidation _validationTools;

        /// <summary>
        /// Called once per lookup; each reader serves a single location query and is disposed right
        /// after it.
        /// </summary>
        private readonly Func<IProductMatrixReader> _readerFactory;
        
        /// <summary>
        /// Set by GetLocationInformation and read later by DownloadFile, UpdateProgress and
        /// ValidateFile, so these values belong to the Pull currently running.
        /// </summary>
        private string LocationUri { get; set; }

        private string BellaroDamAssetHash { get; set; }

        private string SoftwareManagerHash { get; set; }

        public int Priority { get; set; }

        public BellaroDamAssetRepository(IFileValidation validationTools, Func<IProductMatrixReader> readerFactory)
        {
            this._validationTools = validationTools;
            this._readerFactory = readerFactory;
        }

        private void GetLocationInformation(string location)
        {
            // Cleared first, so a location that is not found does not keep the previous pull's
            // values.
            LocationUri = BellaroDamAssetHash = SoftwareManagerHash = null;
            using (var reader = _readerFactory())
            {
                var fileLocation = reader.GetBellaroFileLocation(location);
                if (fileLocation == null) return;
                LocationUri = fileLocation.LocationUri;
                BellaroDamAssetHash = fileLocation.Hash;
                SoftwareManagerHash = fileLocation.ComponentVersion.Hash;
            }
        }
        
        /// <summary>
        /// Returns Error when the location is unknown, no directory can be derived, every attempt
        /// fails or validation fails. It returns Skipped when the caller declines, Cancelled when
        /// cancellation is seen, and Success once the file sits at destinationFilePath.
        /// </summary>
        public RepositoryOperationResult Pull(
            string sourceName,
            string destinationFilePath,
            Func<bool> isCancellationRequested,
            Action<int, string> onStatus,
            Action<string,string> onError,
            Func<string, bool> proceedWithTransfer)
        {
            try
            {
                GetLocationInformation(sourceName);
                if (LocationUri == null || SoftwareManagerHash == null)
                {
                    return RepositoryOperationResult.Error;
                }

                // The caller decides from SoftwareManagerHash; returning false ends the pull
                // before any file is touched.
                if (!proceedWithTransfer(SoftwareManagerHash))
                {
                    return RepositoryOperationResult.Skipped;
                }
                
                var destinationFileDirectory = Path.GetDirectoryName(destinationFilePath);

                // GetDirectoryName returns null for a root path, leaving no folder to hold the
                // work files.
                if (destinationFileDirectory == null)
                {
                    return RepositoryOperationResult.Error;
                }
                
                // Declare local files needed for files downloader
                var canonicalSourceFilePath = Path.Combine(destinationFileDirectory, Path.GetFileName(sourceName));
                // Example: source "pkg/tool.exe" with destination "D:\out\x.exe" gives
                // "D:\out\tool.exe", "D:\out\tool.zip" and "D:\out\tool.part"; for a ".zip" source
                // the zip path equals the canonical path.
                var zipFilePath = Path.ChangeExtension(canonicalSourceFilePath, ".zip");
                var tempFilePath = Path.ChangeExtension(canonicalSourceFilePath,".part");
                
                // If zip exists and is valid, validate and extract to destination path (a zip source is that zip itself, not extracted)
                if (ValidateFile(zipFilePath))
                {
                    // RenamePartFile then moves the canonical file, which extraction must have
                    // produced; if it is absent, File.Move throws and the catch below reports
                    // Error.
                    if (!sourceName.EndsWith(".zip")) ExtractZipFile(zipFilePath, destinationFileDirectory, canonicalSourceFilePath, onStatus);
                    RenamePartFile(canonicalSourceFilePath, destinationFilePath);
                    return RepositoryOperationResult.Success;
                }

                // Otherwise, try to download till validated with several retries.
                var downloaded = false;
                // Attempts 0 through 3 allow up to four downloads; each retry first waits
                // 3^attempt seconds, that is 3, 9 and then 27 seconds.
                for (var attempt = 0; attempt <= 3; ++attempt)
                {
                    // Checked before each attempt, including before any retry wait.
                    if (isCancellationRequested())
                    {
                        // A cancelled download leaves no partial file behind, as a failed one does not.
                        File.Delete(tempFilePath);
                        return RepositoryOperationResult.Cancelled;
                    }
                    if (attempt > 0)
                    {
                        var duration = TimeSpan.FromSeconds(Math.Pow(3, attempt));
                        onError($"Download of '{Path.GetFileName(sourceName)}' failed.", null);
                        onStatus(0, $"Retry[{attempt}] download of '{Path.GetFileName(sourceName)} in {duration.TotalSeconds} seconds.");
                        Thread.Sleep(duration);
                    }

                    if (DownloadFile(tempFilePath, isCancellationRequested, onStatus, onError))
                    {
                        downloaded = true;
                        break;
                    }
                }

                if (!downloaded)
                {
                    // The retry loop failed. Perform the required cleanup steps and deliver an error.
                    File.Delete(tempFilePath);
                    return RepositoryOperationResult.Error;
                }
                
                // If the source is not a zip file, validate the download and extract it. Otherwise, use the downloaded file as is.
                if (!sourceName.EndsWith(".zip"))
                {
                    if (!ValidateFile(tempFilePath))
                    {
                        File.Delete(tempFilePath);
                        onError(
                            Resource.damDownloader_Download_Error_validating_download_,
                            zipFilePath);
                        return RepositoryOperationResult.Error;
                    }
                    // The validated archive stays on disk as .zip after extraction, so a later
                    // Pull with the same asset hash takes the shortcut near the top.
                    CommitZipFile(tempFilePath, zipFilePath);
                    ExtractZipFile(zipFilePath, destinationFileDirectory, canonicalSourceFilePath, onStatus);
                }
                else
                {
                    // For a zip source, the .part download itself becomes the file moved to the
                    // destination.
                    canonicalSourceFilePath = tempFilePath;
                }
                RenamePartFile(canonicalSourceFilePath, destinationFilePath);
                return RepositoryOperationResult.Success;
            }
            catch (Exception exception)
            {
                onError(
                    Resource.damDownloader_Download_Error_downloading_file,
                    exception.Message);
                // An exception raised after cancellation was requested is reported as Cancelled
                // rather than Error.
                return isCancellationRequested() ? RepositoryOperationResult.Cancelled : RepositoryOperationResult.Error;
            }
        }

        private Boolean DownloadFile(
            string tempFilePath,
            Func<bool> isCancellationRequested,
            Action<int, string> onStatus,
            Action<string, string> onError)
        {
            try
            {
                // A leftover .part from an earlier attempt is removed so the new write starts from
                // an empty file.
                if (File.Exists(tempFilePath))
                {
                    File.Delete(tempFilePath);
                }

                using (var fileStream = new FileStream(tempFilePath, FileMode.OpenOrCreate, FileAccess.Write, FileShare.None))
                {
                    var webRequest = WebRequest.CreateHttp(LocationUri);
                    // A non-OK status ends the attempt without an error callback. HttpWebRequest
                    // throws WebException for error status codes, which lands in the catch below
                    // and goes to onError.
                    if (!(webRequest.GetResponse() is HttpWebResponse httpWebResponse) || httpWebResponse.StatusCode != HttpStatusCode.OK)
                        return false;

                    // ContentLength is -1 when the server sends no length.
                    var totalBytesLength = httpWebResponse.ContentLength;

                    long totalBytesRead = 0;
                    var lastProgress = -1;

                    using (var binaryReader = new BinaryReader(httpWebResponse.GetResponseStream() ?? throw new ArgumentNullException("GetResponseStream")))
                    {
                        // Without a content length (-1) the body is read until the stream ends.
                        while (totalBytesLength < 0 || totalBytesRead < totalBytesLength)
                        {
                            if (isCancellationRequested())
                            {
                                // Counts as a failed attempt; Pull sees the cancellation at its
                                // next loop check and deletes the .part file.
                                return false;
                            }

                            var bytes = binaryReader.ReadBytes(PayloadSize);
                            // The stream ended: without a content length the download is complete;
                            // before the announced length, the download failed.
                            if (bytes.Length == 0)
                            {
                                if (totalBytesLength < 0) break;
                                return false;
                            }

                            fileStream.Write(bytes, 0, bytes.Length);

                            totalBytesRead += bytes.Length;

                            // Progress needs a known length as divisor, so streams without one
                            // report nothing here.
                            if (totalBytesLength > 0) UpdateProgress(totalBytesRead, totalBytesLength, ref lastProgress, onStatus);
                        }
                    }

                    fileStream.Close();
                }

                return true;
            }
            catch (Exception exception)
            {
                onError?.Invoke(exception.Message, exception?.InnerException?.Message);
                return false;
            }
        }
        
        private void ExtractZipFile(string zipFilePath, string destinationPath, string canonicalSourceFilePath, Action<int, string> onStatus)
        {
            onStatus(99, "Unpacking...");

            // ExtractToDirectory throws if a file it would write already exists, so the previous
            // copy of the expected file is removed first; other entries of the archive are not
            // cleared.
            if (File.Exists(canonicalSourceFilePath))
            {
                File.Delete(canonicalSourceFilePath);
            }

            ZipFile.ExtractToDirectory(zipFilePath, destinationPath);
        }

        private void CommitZipFile(string tempFilePath, string zipFilePath)
        {
            // File.Move fails when the target exists, so an older zip is removed first.
            if (File.Exists(zipFilePath))
            {
                File.Delete(zipFilePath);
            }
            File.Move(tempFilePath, zipFilePath);
        }

        private void RenamePartFile(string canonicalSourcePath, string destinationFilePath)
        {
            // As with the zip, the target must be gone before File.Move can succeed.
            if (File.Exists(destinationFilePath))
            {
                File.Delete(destinationFilePath);
            }
            File.Move(canonicalSourcePath, destinationFilePath);
        }
        
        private void UpdateProgress(long totalBytesRead, long totalBytesLength, ref int lastProgress, Action<int, string> onStatus)
        {
            // Example: 4,096 of 8,192 bytes gives 50; 8,192 of 1,000,000 truncates 0.8192 to 0.
            var progress = (int) ((double) totalBytesRead / totalBytesLength * 100.0);

            // Only a change of whole percent raises onStatus; lastProgress starts at -1, so the
            // first chunk always reports.
            if (lastProgress == progress)
            {
                return;
            }

            lastProgress = progress;

            onStatus(progress, $"{progress}% \"{LocationUri}\" using {Name}");
        }
        
        /// <summary>
        /// Checks the file against BellaroDamAssetHash from the lookup, both for a cached zip and
        /// for a fresh download.
        /// </summary>
        private bool ValidateFile(string downloadFilePath)
        {
            return _validationTools.VerifyIntegrity(BellaroDamAssetHash, downloadFilePath);
        }
    }
}
