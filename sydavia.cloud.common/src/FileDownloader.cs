/*
 * Saves a named remote file to a ".part" path in the download folder by asking each pull
 * repository in ascending Priority order to fill it, stopping at the first Success, Skipped or
 * Cancelled. A successful pull is checked against the hash that repository reported, then
 * against the file's certificate and Authenticode signature. Only a file that passes is renamed to
 * drop ".part"; a failing one is deleted. Cancel sets a flag that repositories poll, and Download
 * clears it on entry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using sydavia.cloud.common.Configurations;
using sydavia.cloud.common.Enum;
using sydavia.cloud.common.Properties;

namespace sydavia.cloud.common
{
	public sealed class FileDownloader : IDownloader
	{
		public event EventHandler<CloudStatusEventArgs> StatusUpdate;
		public event EventHandler<CloudErrorEventArgs> Error;

		private readonly IFileValidation _validationTools;
		private bool _cancelled;
		private readonly DownloadConfiguration _config;
		private readonly IEnumerable<IPullRepository> _repositories;

		#region Status Events
		private void OnStatus(int percentComplete, string details = null)
		{
			// Once cancelled, progress events stop, but errors are still raised.
			if (_cancelled) return;
			StatusUpdate?.Invoke(this, new CloudStatusEventArgs(percentComplete, details));
		}

		private void OnError(string error, string innerError)
		{
			Error?.Invoke(this, new CloudErrorEventArgs(error, innerError));
		}
		#endregion

		public FileDownloader(DownloadConfiguration config, IFileValidation validationTools, IEnumerable<IPullRepository> repositories)
		{
			_config = config;
			_validationTools = validationTools;
			_repositories = repositories;
		}


		public void Cancel()
		{
			_cancelled = true;
		}

		public string DownloadedFile { get; set; }

		public RepositoryOperationResult Download(string sourceFilename, string downloadLocation = null, string saveAsFilename = null, Func<string, bool> proceedWithTransfer = null)
		{
			try
			{
				// Resets the flag so that a Cancel from an earlier call does not stop this
				// download.
				_cancelled = false;

				downloadLocation = downloadLocation ?? _config.DownloadLocation;

				// For example, "app.exe" in "C:\dl" becomes "C:\dl\app.exe.part", which
				// CommitDownload later renames to "C:\dl\app.exe".
				var downloadFilePath = Path.Combine(downloadLocation, (saveAsFilename ?? sourceFilename) + ".part");
				var file = new FileInfo(downloadFilePath);
				file.Directory?.Create();

				var result = RepositoryOperationResult.Error;

				foreach (var repository in _repositories.OrderBy(r => r.Priority))
				{
					try
					{
						result = Pull(sourceFilename, proceedWithTransfer, repository, downloadFilePath);
						// Any other result, including a caught exception, moves on to the next
						// repository. The last result is returned, and Error is returned if there
						// are no repositories.
						if (result == RepositoryOperationResult.Success || result == RepositoryOperationResult.Skipped || result == RepositoryOperationResult.Cancelled)
							break;
					}
					catch (RepositoryException e)
					{
						OnError(e.Message, e.InnerMessage);
						result = e.Status;
					}
					catch (Exception ex)
					{
						OnError(Resources.FileDownloader_Download_Error_downloading_file, ex.Message);
						result = RepositoryOperationResult.Error;
					}
				}

				return result;
			}
			catch (Exception ex)
			{
				OnError(Resources.FileDownloader_Download_Error_downloading_file, ex.Message);
				return RepositoryOperationResult.Error;
			}
		}

		private RepositoryOperationResult Pull(string sourceFilename, Func<string, bool> proceedWithTransfer, IPullRepository repository, string destinationFilePath)
		{
			string hash = null;
			var result = repository.Pull(sourceFilename, destinationFilePath,
				() => _cancelled, OnStatus, OnError,
				remoteHash =>
				{
					// A null remote hash throws, so no transfer goes ahead without a hash to
					// validate against. If no proceedWithTransfer is given, the transfer goes
					// ahead.
					hash = remoteHash ?? throw new Exception(Resources.FileDownloader_Download_Error_validating_download);
					return proceedWithTransfer?.Invoke(hash) ?? true;
				});

			if (result != RepositoryOperationResult.Success)
				return result;

			if (!ValidateFile(destinationFilePath, hash))
				return RepositoryOperationResult.Error;

			CommitDownload(destinationFilePath);

			return RepositoryOperationResult.Success;
		}

		private static void CommitDownload(string localFilePath)
		{
			// Passing null removes only the last extension, so "app.exe.part" becomes "app.exe".
			var destination = Path.ChangeExtension(localFilePath, null);

			// On .NET Framework, File.Move throws if the target exists, so an older copy is
			// deleted first.
			if (File.Exists(destination))
				File.Delete(destination);

			File.Move(localFilePath, destination);
		}

		private bool ValidateFile(string downloadFilePath, string hash)
		{
			if (!_validationTools.VerifyIntegrity(hash, downloadFilePath))
			{
				File.Delete(downloadFilePath);

				OnError(Resources.FileDownloader_Download_Error_validating_download, downloadFilePath);
				return false;
			}

			// Both signing checks must pass. A failing file is deleted here, as it is after a hash
			// mismatch.
			if (!_validationTools.IsCertificateValid(new[] { downloadFilePath }) || !_validationTools.IsAuthenticodeValid(downloadFilePath))
			{
				File.Delete(downloadFilePath);

				OnError(Resources.FileDownloader_Download_Invalid_signing_certificate, downloadFilePath);
				return false;
			}

			return true;
		}

		public int Priority { get; set; }
	}
}
