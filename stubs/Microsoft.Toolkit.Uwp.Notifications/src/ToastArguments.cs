/*
 * Stand-in for Microsoft.Toolkit.Uwp.Notifications (it does not restore for net48): the key/value
 * arguments a toast or one of its buttons carries back when the user activates it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Toolkit.Uwp.Notifications
{
	public class ToastArguments
	{
		private readonly Dictionary<string, string> _values = new Dictionary<string, string>();

		public ToastArguments Add(string key, string value)
		{
			_values[key] = value;
			return this;
		}

		public bool TryGetValue(string key, out string value)
		{
			return _values.TryGetValue(key, out value);
		}

		/// <summary>
		/// Throws KeyNotFoundException for a key the arguments do not hold.
		/// </summary>
		public string Get(string key)
		{
			return _values[key];
		}

		/// <summary>
		/// Reads the form ToString writes: key=value pairs joined by ';', each part escaped.
		/// </summary>
		public static ToastArguments Parse(string toastArgumentsStr)
		{
			var result = new ToastArguments();
			foreach (var pair in (toastArgumentsStr ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
			{
				var parts = pair.Split('=');
				result.Add(Uri.UnescapeDataString(parts[0]), parts.Length > 1 ? Uri.UnescapeDataString(parts[1]) : null);
			}

			return result;
		}

		public override string ToString()
		{
			return string.Join(";", _values.Select(v => Uri.EscapeDataString(v.Key) + (v.Value == null ? "" : "=" + Uri.EscapeDataString(v.Value))));
		}
	}
}
