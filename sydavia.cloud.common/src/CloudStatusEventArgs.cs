/*
 * Progress of a transfer: percent done and a line of detail.
 */
using System;

namespace sydavia.cloud.common
{
	public class CloudStatusEventArgs : EventArgs
	{
		public CloudStatusEventArgs(int percentComplete, string details)
		{
			PercentComplete = percentComplete;
			Details = details;
		}

		public int PercentComplete { get; }

		public string Details { get; }
	}
}
