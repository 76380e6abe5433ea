/*
 * A repository that stores a local file under a name, together with the file's hash.
 */
using System;
using sydavia.cloud.common.Enum;

namespace sydavia.cloud.common
{
	public interface IPushRepository : IRepository
	{
		RepositoryOperationResult Push(string sourceFilePath, string destinationName, string hash,
			Action<int, string> onStatus, Action<string, Exception> onError);
	}
}
