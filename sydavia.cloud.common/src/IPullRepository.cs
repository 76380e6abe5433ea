/*
 * A repository that copies a named remote file to a local path. proceedWithTransfer receives the
 * remote file's hash before the transfer and may refuse it.
 */
using System;
using sydavia.cloud.common.Enum;

namespace sydavia.cloud.common
{
	public interface IPullRepository : IRepository
	{
		RepositoryOperationResult Pull(string sourceName, string destinationFilePath, Func<bool> isCancellationRequested,
			Action<int, string> onStatus, Action<string, string> onError, Func<string, bool> proceedWithTransfer);
	}
}
