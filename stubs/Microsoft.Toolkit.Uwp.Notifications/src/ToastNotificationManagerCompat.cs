/*
 * Stand-in for Microsoft.Toolkit.Uwp.Notifications (it does not restore for net48): keeps the
 * toasts shown in a history that can be removed from by tag and group, updates a shown toast's
 * data, and offers the activation event that the application listens on (raised only where a
 * notification centre reports a click, which this stand-in has not).
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Windows.UI.Notifications;

namespace Microsoft.Toolkit.Uwp.Notifications
{
	public delegate void OnActivated(ToastNotificationActivatedEventArgsCompat e);

	public class ToastNotificationActivatedEventArgsCompat : EventArgs
	{
		public string Argument { get; set; }
	}

	public static class ToastNotificationManagerCompat
	{
		public static ToastNotificationHistoryCompat History { get; } = new ToastNotificationHistoryCompat();

		public static event OnActivated OnActivated;

		public static ToastNotifierCompat CreateToastNotifier()
		{
			return new ToastNotifierCompat();
		}

		internal static void Show(ToastNotification toast)
		{
			History.Add(toast);
			Trace.WriteLine("Toast [" + toast.Group + "/" + toast.Tag + "]: " + string.Join(" | ", toast.Content.Texts));
		}
	}

	public class ToastNotificationHistoryCompat
	{
		private readonly List<ToastNotification> _toasts = new List<ToastNotification>();

		internal void Add(ToastNotification toast)
		{
			lock (_toasts)
			{
				// A toast with the tag and group of one already shown replaces it.
				if (toast.Tag != null)
				{
					_toasts.RemoveAll(t => t.Tag == toast.Tag && t.Group == toast.Group);
				}

				_toasts.Add(toast);
			}
		}

		public IReadOnlyList<ToastNotification> GetHistory()
		{
			lock (_toasts)
			{
				var now = DateTimeOffset.Now;
				_toasts.RemoveAll(t => t.ExpirationTime != null && t.ExpirationTime <= now);
				return _toasts.ToList();
			}
		}

		public void Remove(string tag, string group)
		{
			lock (_toasts)
			{
				_toasts.RemoveAll(t => t.Tag == tag && t.Group == group);
			}
		}

		public void RemoveGroup(string group)
		{
			lock (_toasts)
			{
				_toasts.RemoveAll(t => t.Group == group);
			}
		}
	}

	public class ToastNotifierCompat
	{
		/// <summary>
		/// Data with a sequence number lower than the toast's current one is ignored.
		/// </summary>
		public NotificationUpdateResult Update(NotificationData data, string tag, string group)
		{
			var toast = ToastNotificationManagerCompat.History.GetHistory().FirstOrDefault(t => t.Tag == tag && t.Group == group);
			if (toast == null)
			{
				return NotificationUpdateResult.NotificationNotFound;
			}

			if (toast.Data == null)
			{
				toast.Data = new NotificationData();
			}
			else if (data.SequenceNumber != 0 && data.SequenceNumber < toast.Data.SequenceNumber)
			{
				return NotificationUpdateResult.Failed;
			}

			toast.Data.SequenceNumber = data.SequenceNumber;
			foreach (var value in data.Values)
			{
				toast.Data.Values[value.Key] = value.Value;
			}

			return NotificationUpdateResult.Succeeded;
		}
	}
}
