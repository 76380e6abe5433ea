/*
 * Downloads a named file from the bound pull repositories, reporting progress and errors as
 * events.
 */
using System;
using sydavia.cloud.common.Enum;

namespace sydavia.cloud.common
{
	public interface IDownloader
	{
		event EventHandler<CloudStatusEventArgs> StatusUpdate;
		event EventHandler<CloudErrorEventArgs> Error;

		void Cancel();

		RepositoryOperationResult Download(string sourceFilename, string downloadLocation = null, string saveAsFilename = null, Func<string, bool> proceedWithTransfer = null);
	}
}
