/*
 * An error during a transfer: the message and the underlying detail.
 */
using System;

namespace sydavia.cloud.common
{
	public class CloudErrorEventArgs : EventArgs
	{
		public CloudErrorEventArgs(string error, string innerError)
		{
			Error = error;
			InnerError = innerError;
		}

		public string Error { get; }

		public string InnerError { get; }
	}
}
