/*
 * Stand-in for the WinRT Windows.UI.Notifications types (Microsoft.Windows.SDK.Contracts is not
 * served): a shown toast with its tag, group, expiry, priority and bindable data.
 */
using System;
using System.Collections.Generic;
using Microsoft.Toolkit.Uwp.Notifications;

namespace Windows.UI.Notifications
{
	public enum ToastNotificationPriority
	{
		Default,
		High
	}

	public enum NotificationUpdateResult
	{
		Succeeded,
		Failed,
		NotificationNotFound
	}

	public class ToastNotification
	{
		internal ToastNotification(ToastContentBuilder content)
		{
			Content = content;
		}

		public ToastContentBuilder Content { get; }
		public string Tag { get; set; }
		public string Group { get; set; }
		public DateTimeOffset? ExpirationTime { get; set; }
		public ToastNotificationPriority Priority { get; set; }
		public NotificationData Data { get; set; }
	}

	public class NotificationData
	{
		public uint SequenceNumber { get; set; }
		public IDictionary<string, string> Values { get; } = new Dictionary<string, string>();
	}
}
