/*
 * Downloads an object from an S3 bucket into a local file, resuming a partial file when one
 * exists. The constructor builds the S3 client from a named profile in a shared credentials file.
 * Pull then reads the object's checksum from its metadata, lets the caller decide whether to
 * transfer, requests the object or its remaining byte range, and streams it to disk. While the
 * file is written, progress events go to WriteProgress, which polls the caller's cancellation
 * callback and passes percentage changes on through UpdateStatus. The callbacks and token source
 * are held in instance fields for the duration of one Pull.
 */
using Amazon;
using Amazon.Runtime;
using Amazon.Runtime.CredentialManagement;
using Amazon.S3;
using Amazon.S3.Model;
using sydavia.aws.s3.Properties;
using sydavia.cloud.common;
using sydavia.cloud.common.Configurations;
using sydavia.cloud.common.Enum;
using sydavia.common.Utilities;
using System;
using System.Net;
using System.Threading;

namespace sydavia.aws.s3
{
    public sealed class S3ObjectRepository : IPullRepository
    {
        /// <summary>
        /// Stays null when the profile or its credentials cannot be resolved, and GetMetadata
        /// checks for this before any request is made.
        /// </summary>
        private IAmazonS3 _client;
        private readonly DownloadConfiguration _config;
        private const string Name = "AWS S3 cloud services";
        private Func<bool> _cancelFunc;
        private Action<int, string> _statusAction;
        private CancellationTokenSource _cancellationSource;
        /// <summary>
        /// Holds the last percentage reported, so repeated progress events for the same value are
        /// dropped.
        /// </summary>
        private int _currentPercentage;

        public S3ObjectRepository(DownloadConfiguration config)
        {
            _config = config;
            InitializeS3Client();
        }

        private void InitializeS3Client()
        {
            // If the profile is not found or yields no credentials, this returns early and leaves
            // _client unset without throwing.
            SharedCredentialsFile sharedCredentialsFile = new SharedCredentialsFile(_config.CredentialsFile);
            if (!sharedCredentialsFile.TryGetProfile(_config.CredentialsName, out CredentialProfile credentialProfile))
                return;
            if (!AWSCredentialsFactory.TryGetAWSCredentials(credentialProfile, sharedCredentialsFile, out AWSCredentials awsCredential))
                return;
            // Reads and writes time out after 120 seconds, failed requests are retried twice, and
            // the region comes from the profile.
            AmazonS3Config clientConfig = new AmazonS3Config()
            {
                ReadWriteTimeout = TimeSpan.FromSeconds(120.0),
                MaxErrorRetry = 2,
                RegionEndpoint = credentialProfile.Region
            };
            // Both the access key and the secret key are passed through PwdEncrypter.Decrypt
            // before the client is built.
            _client = new AmazonS3Client(PwdEncrypter.Decrypt(awsCredential.GetCredentials().AccessKey), PwdEncrypter.Decrypt(awsCredential.GetCredentials().SecretKey), clientConfig);
        }

        #region IPullRepository

        public int Priority { get; set; }

        public RepositoryOperationResult Pull(string sourceName, string destinationFilePath, Func<bool> isCancellationRequested, Action<int, string> onStatus, Action<string, string> onError, Func<string, bool> proceedWithTransfer)
        {
            try
            {
                // For example, base dir "data\" and source "a\b.zip" give the key "data/a/b.zip".
                string remoteFilenamePath = (_config.RemoteFileBaseDir + sourceName).Replace("\\", "/");
                // Throws when the client is missing or the metadata request fails, and that
                // exception is handled by the general catch below.
                string checkSum = GetCheckSum(remoteFilenamePath);
                // The caller compares the remote checksum against its own state, and a refusal is
                // returned as Skipped rather than as a failure.
                if (!proceedWithTransfer(checkSum))
                    return RepositoryOperationResult.Skipped;

                // A local file of 1000 bytes gives the range "bytes=1000-" and opens the file in
                // append mode, while no file gives 0 and a full download.
                var partialSize = GetPartialSize(destinationFilePath);

                var request = new GetObjectRequest()
                {
                    BucketName = _config.CloudAddress,
                    Key = remoteFilenamePath,
                    // A partial file is resumed: only the bytes after it are requested and appended.
                    ByteRange = partialSize > 0 ? new ByteRange($"bytes={partialSize}-") : null
                };
                using (GetObjectResponse objectResponse = _client.GetObject(request))
                {
                    try
                    {
                        // These fields are set before the event is subscribed, so WriteProgress
                        // can see them from the first progress event onward.
                        _cancelFunc = isCancellationRequested;
                        _statusAction = onStatus;
                        objectResponse.WriteObjectProgressEvent += WriteProgress;
                        using (_cancellationSource = new CancellationTokenSource())
                        {
                            //write remote file directly to disk and show progress
                            objectResponse.WriteResponseStreamToFileAsync(destinationFilePath, partialSize > 0, _cancellationSource.Token).Wait(_cancellationSource.Token);
                        }
                    }
                    finally
                    {
                        // Unsubscribing and clearing the fields in finally keeps a later event
                        // from reaching callbacks that belong to this transfer.
                        objectResponse.WriteObjectProgressEvent -= WriteProgress;
                        _cancellationSource = null;
                        _cancelFunc = null;
                        _statusAction = null;
                    }
                }
                return RepositoryOperationResult.Success;
            }
            catch (OperationCanceledException)
            {
                // This is reached when WriteProgress cancels the token source, because Wait then
                // throws OperationCanceledException.
                return RepositoryOperationResult.Cancelled;
            }
            catch (Exception x)
            {
                // onError is called for every exception that is not a cancellation, before the
                // result is chosen.
                onError(Resource.S3Downloader_Download_Error_downloading_file, x.Message);
                var httpException = x as AmazonS3Exception;
                if (httpException == null)
                    return RepositoryOperationResult.Error;
                // A 404 from S3 maps to SourceNotReachable, and every other error maps to Error.
                return httpException.StatusCode == HttpStatusCode.NotFound ? RepositoryOperationResult.SourceNotReachable : RepositoryOperationResult.Error;
            }
        }

        #endregion IPullRepository

        #region Helpers

        private GetObjectMetadataResponse GetMetadata(string remoteFilenamePath)
        {
            if (_client == null)
                throw new Exception(Resource.Downloader_Download_Unable_to_contact_remote_server___Missing_Credentials);

            try
            {
                return _client.GetObjectMetadata(_config.CloudAddress, remoteFilenamePath);
            }
            catch (Exception x)
            {
                // The error is classified the same way as in Pull and then rethrown as a
                // RepositoryException that carries the status.
                RepositoryOperationResult downloadStatus = RepositoryOperationResult.Error;
                var httpException = x as AmazonS3Exception;
                if (httpException != null)
                    downloadStatus = httpException.StatusCode == HttpStatusCode.NotFound ? RepositoryOperationResult.SourceNotReachable : RepositoryOperationResult.Error;

                throw new RepositoryException(Resource.S3Downloader_Download_Error_downloading_file, x.Message, downloadStatus);
            }
        }

        private string GetCheckSum(string remoteFilenamePath)
        {
            // The checksum is read from the object's user metadata under the x-amz-meta-md5chksum
            // key.
            return GetMetadata(remoteFilenamePath).Metadata["x-amz-meta-md5chksum"];
        }

        private void WriteProgress(object sender, WriteObjectProgressArgs e)
        {
            // Once cancellation has been requested, later progress events neither poll the
            // callback nor report status.
            if (_cancellationSource?.IsCancellationRequested ?? false)
                return;

            if (_cancelFunc?.Invoke() ?? false)
            {
                // Cancelling here makes the pending write and its Wait end, and the resulting
                // exception becomes Cancelled in Pull.
                _cancellationSource?.Cancel(true);
                return;
            }

            UpdateStatus(e.PercentDone, e.Key);
        }

        private void UpdateStatus(int percentDone, string remoteFilenamePath)
        {
            // Events at 42, 42 and 43 percent produce two status calls, one for 42 and one for 43.
            if (_currentPercentage == percentDone)
                return;

            _currentPercentage = percentDone;
            _statusAction?.Invoke(percentDone, $"{percentDone}% \"{remoteFilenamePath}\" using {Name}");
        }

        private static long GetPartialSize(string part)
        {
            // A missing file counts as zero bytes, so the object is downloaded from the start.
            return System.IO.File.Exists(part) ? new System.IO.FileInfo(part).Length : 0;
        }

        #endregion Helpers
    }
}
