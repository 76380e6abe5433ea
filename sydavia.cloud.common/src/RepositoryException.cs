/*
 * Thrown by a repository with the result the failed operation stands for.
 */
using System;
using sydavia.cloud.common.Enum;

namespace sydavia.cloud.common
{
	public class RepositoryException : Exception
	{
		public RepositoryException(string message, string innerMessage, RepositoryOperationResult status) : base(message)
		{
			InnerMessage = innerMessage;
			Status = status;
		}

		public string InnerMessage { get; }

		public RepositoryOperationResult Status { get; }
	}
}
