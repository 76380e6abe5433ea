/*
 * Stand-in for Microsoft.Toolkit.Uwp.Notifications (it does not restore for net48): collects a
 * toast's texts, arguments, buttons, logo, scenario, audio and visual children, and Show hands the
 * finished toast to ToastNotificationManagerCompat, which keeps it in its history and traces it.
 * There is no Windows notification centre here, so nothing is drawn.
 */
using System;
using System.Collections.Generic;
using Windows.UI.Notifications;

namespace Microsoft.Toolkit.Uwp.Notifications
{
	public delegate void CustomizeToast(ToastNotification toast);

	public enum ToastScenario
	{
		Default,
		Alarm,
		Reminder,
		IncomingCall
	}

	public enum ToastGenericAppLogoCrop
	{
		Default,
		None,
		Circle
	}

	public class ToastContentBuilder
	{
		public ToastArguments Arguments { get; } = new ToastArguments();
		public List<string> Texts { get; } = new List<string>();
		public List<ToastButton> Buttons { get; } = new List<ToastButton>();
		public List<IToastBindingGenericChild> VisualChildren { get; } = new List<IToastBindingGenericChild>();
		public string AttributionText { get; private set; }
		public Uri AppLogoOverride { get; private set; }
		public ToastGenericAppLogoCrop AppLogoCrop { get; private set; }
		public ToastScenario Scenario { get; private set; }
		public Uri Audio { get; private set; }

		public ToastContentBuilder AddArgument(string key, string value)
		{
			Arguments.Add(key, value);
			return this;
		}

		public ToastContentBuilder AddText(string text)
		{
			Texts.Add(text);
			return this;
		}

		public ToastContentBuilder AddAttributionText(string text)
		{
			AttributionText = text;
			return this;
		}

		public ToastContentBuilder AddButton(ToastButton button)
		{
			Buttons.Add(button);
			return this;
		}

		public ToastContentBuilder AddVisualChild(IToastBindingGenericChild child)
		{
			VisualChildren.Add(child);
			return this;
		}

		public ToastContentBuilder AddAppLogoOverride(Uri uri, ToastGenericAppLogoCrop? hintCrop = null)
		{
			AppLogoOverride = uri;
			AppLogoCrop = hintCrop ?? ToastGenericAppLogoCrop.Default;
			return this;
		}

		public ToastContentBuilder SetToastScenario(ToastScenario scenario)
		{
			Scenario = scenario;
			return this;
		}

		public ToastContentBuilder AddAudio(Uri src)
		{
			Audio = src;
			return this;
		}

		public void Show()
		{
			Show(null);
		}

		public void Show(CustomizeToast customize)
		{
			var toast = new ToastNotification(this);
			customize?.Invoke(toast);
			ToastNotificationManagerCompat.Show(toast);
		}
	}

	public class ToastButton
	{
		public string Content { get; private set; }
		public ToastArguments Arguments { get; } = new ToastArguments();
		public bool BackgroundActivation { get; private set; }

		public ToastButton SetContent(string content)
		{
			Content = content;
			return this;
		}

		public ToastButton AddArgument(string key, string value)
		{
			Arguments.Add(key, value);
			return this;
		}

		public ToastButton SetBackgroundActivation()
		{
			BackgroundActivation = true;
			return this;
		}
	}

	public interface IToastBindingGenericChild
	{
	}

	/// <summary>
	/// A progress bar whose values are read from the toast's data under the given binding names.
	/// </summary>
	public class AdaptiveProgressBar : IToastBindingGenericChild
	{
		public string Title { get; set; }
		public BindableProgressBarValue Value { get; set; }
		public BindableString ValueStringOverride { get; set; }
		public BindableString Status { get; set; }
	}

	public class BindableString
	{
		public BindableString(string bindingName)
		{
			BindingName = bindingName;
		}

		public string BindingName { get; }
	}

	public class BindableProgressBarValue
	{
		public BindableProgressBarValue(string bindingName)
		{
			BindingName = bindingName;
		}

		public string BindingName { get; }
	}
}
