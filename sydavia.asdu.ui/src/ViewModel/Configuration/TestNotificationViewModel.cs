using System;
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using sydavia.asdu.common.Enums;
using Microsoft.Toolkit.Uwp.Notifications;
using Windows.UI.Notifications;
using Application = System.Windows.Application;
using System.Windows.Input;

namespace sydavia.asdu.ui.ViewModel.Configuration
{
    /// <summary>
    /// View model behind the test notification page; each command sends a toast built from the
    /// bound Title, Message and Action fields so the toast layouts can be tried by hand.
    /// </summary>
    public class TestNotificationViewModel : ViewModelBase
    {
        /// <summary>
        /// Each member name is appended to "ms-winsoundevent:Notification.Looping." to pick the
        /// looping sound, so renaming a member changes the sound URI that is built.
        /// </summary>
        public enum ToastAlarmType
        {
            Alarm,
            Alarm2,
            Alarm3,
            Alarm4,
            Alarm5,
            Alarm6,
            Alarm7,
            Alarm8,
            Alarm9,
            Alarm10
        }

        /// <summary>
        /// RelayCommand object for Send Notify button.
        /// </summary>
        public ICommand SendNotificationCommand { get; private set; }


        /// <summary>
        /// RelayCommand object for Send AutoInstall Notify button.
        /// </summary>
        public ICommand SendAutoInstallNotificationCommand { get; private set; }


        /// <summary>
        /// RelayCommand object for setting notification type.
        /// </summary>
        public ICommand UpdateNotificationTypeCommand { get; private set; }

        /// <summary>
        /// RelayCommand object for Send Start Progress button.
        /// </summary>
        public ICommand SendProgressNotificationCommand { get; private set; }

        /// <summary>
        /// RelayCommand object for Send Progress Update button.
        /// </summary>
        public ICommand SendUpdateProgressNotificationCommand { get; private set; }

        /// <summary>
        /// Title of the Notification
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Message
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Action for the button
        /// </summary>
        public string Action { get; set; }

        /// <summary>
        /// Recomputed on every read from the enum, so adding a member to ToastAlarmType is enough
        /// to list it.
        /// </summary>
        public IEnumerable<ToastAlarmType> AlarmTypes => Enum.GetValues(typeof(ToastAlarmType)).Cast<ToastAlarmType>();

        public ToastAlarmType SelectedAlarmType { get; set; }

        /// <summary>
        /// The ProgressString is a number between 0.0 and 1.0 - indicating the percentage of the progress bar dislayed.
        /// </summary>
        public string ProgressValue { get; set; }

        /// <summary>
        /// Progress Value String
        /// </summary>
        public string ProgressValueString { get; set; }

        /// <summary>
        /// Progress Status
        /// </summary>
        public string ProgressStatus { get; set; }

        /// <summary>
        /// The Type of Notification
        /// </summary>
        public SoftwareNotificationType NotificationType { get; set; }

        /// <summary>
        /// Shared by the progress toast and every progress update; it only ever grows, so each new
        /// data set carries a higher sequence number than the one before.
        /// </summary>
        private uint _sequence = 1;

        /// <summary>
        /// Constructor
        /// </summary>
        public TestNotificationViewModel()
        {
            SendNotificationCommand = new RelayCommand(SendNotification);
            SendAutoInstallNotificationCommand = new RelayCommand(SendAutoInstallNotification);

            // The parameter comes from the view's command parameter and must convert to
            // SoftwareNotificationType.
            UpdateNotificationTypeCommand = new RelayCommand<SoftwareNotificationType>(OnNotificationTypeChanged);
            // None adds no logo override, so a toast sent before any type is picked uses the
            // default look.
            NotificationType = SoftwareNotificationType.None;

            SendProgressNotificationCommand = new RelayCommand(SendProgressNotification);
            SendUpdateProgressNotificationCommand = new RelayCommand(SendUpdateProgressNotification);
        }

        private void SendUpdateProgressNotification()
        {
            // Action is passed as the jobId, so this only updates a progress toast shown earlier
            // with the same Action value as its tag.
            UpdateProgress(ProgressValue, ProgressValueString, ProgressStatus, Action);
        }

        private void SendProgressNotification()
        {
            // Action becomes the tag of the progress toast, and later updates find it by that tag.
            ShowProgressNotification(Title, Message, Action);
        }

        private void SendAutoInstallNotification()
        {
            // A null Action gets a new Guid as the jobId, so the buttons still carry an id.
            ShowAutoInstallNotification("SoftwareProvider", Title, Message, Action, SelectedAlarmType);
        }

        private void OnNotificationTypeChanged(SoftwareNotificationType type)
        {
            NotificationType = type;
        }

        private void SendNotification()
        {
            ShowNotificationMessage("SoftwareProvider", Title, Message, NotificationType, Action);
        }

        /// <summary>
        /// Builds the Notification and Displays it
        /// </summary>
        /// <param name="sender">Sender of the Notification</param>
        /// <param name="title">Title for the message</param>
        /// <param name="message">Message</param>
        /// <param name="type">Type of Notification</param>
        /// <param name="action">ID of the action</param>
        /// <param name="softwareId"></param>
        public void ShowNotificationMessage(string sender, string title, string message, SoftwareNotificationType type, string action, string softwareId)
        {
            // The sender and action arguments are read back when the toast body is clicked.
            var notificationBuilder = new ToastContentBuilder()
                .AddArgument("sender", sender)
                .AddArgument("action", action)
                .AddText(title)
                // one line of normal text
                .AddText(message);
            // Blank or whitespace ids are left out, so the activation carries no softwareId
            // argument in that case.
            if (!string.IsNullOrWhiteSpace(softwareId))
            {
                notificationBuilder.AddArgument("softwareId", softwareId);
            }

            // set the correct icon for the correct severity 
            switch (type)
            {
                case SoftwareNotificationType.None:
                    break;
                case SoftwareNotificationType.Error:
                    // %programdata% is expanded, so the URI names the images folder on this machine.
                    notificationBuilder.AddAppLogoOverride(new Uri(Environment.ExpandEnvironmentVariables(@"file:///%programdata%/SYDAVIA Imaging/Software Manager/toast/images/toast-error.png")), ToastGenericAppLogoCrop.Circle);
                    break;
                case SoftwareNotificationType.Information:
                    notificationBuilder.AddAppLogoOverride(new Uri(Environment.ExpandEnvironmentVariables(@"file:///%programdata%/SYDAVIA Imaging/Software Manager/toast/images/toast-info.png")), ToastGenericAppLogoCrop.Circle);
                    break;
                case SoftwareNotificationType.Warning:
                    notificationBuilder.AddAppLogoOverride(new Uri(Environment.ExpandEnvironmentVariables(@"file:///%programdata%/SYDAVIA Imaging/Software Manager/toast/images/toast-warning.png")), ToastGenericAppLogoCrop.Circle);
                    break;
                default:
                    // Any SoftwareNotificationType value without a case here throws before a toast
                    // is shown.
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }


            // Show the Toast Notification
            Application.Current.Dispatcher.Invoke(() => { notificationBuilder.Show(); });

        }

        /// <summary>
        /// Show Notification message with a title, message and a type
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="title"></param>
        /// <param name="message"></param>
        /// <param name="type"></param>
        public void ShowNotificationMessage(string sender, string title, string message, SoftwareNotificationType type, string action)
        {
            // Sends the toast with no softwareId argument.
            ShowNotificationMessage(sender, title, message, type, action, null);
        }
        /// <summary>
        /// Shows the accept, snooze or dismiss alarm toast; every button activates in the
        /// background and carries the same sender and jobId, and only the action differs.
        /// </summary>
        public void ShowAutoInstallNotification(string sender, string title, string message, string jobId, ToastAlarmType alarmType)
        {
            jobId = jobId ?? Guid.NewGuid().ToString();

            var builder = new ToastContentBuilder()
                .AddText(title)
                .AddText(message);

            builder.AddButton(new ToastButton()
                    .SetContent("Accept")
                    .AddArgument("sender", sender)
                    .AddArgument("action", "auto-install")
                    .AddArgument("jobId", jobId)
                    .SetBackgroundActivation()
                );

            builder.AddButton(new ToastButton()
                    .SetContent("Snooze")
                    .AddArgument("sender", sender)
                    .AddArgument("action", "auto-snooze")
                    .AddArgument("jobId", jobId)
                    .SetBackgroundActivation()
                );

            builder.AddButton(new ToastButton()
                .SetContent("Dismiss")
                .AddArgument("sender", sender)
                .AddArgument("action", "auto-dismiss")
                .AddArgument("jobId", jobId)
                .SetBackgroundActivation()
            );

            // Set scenario to Alarm, which is our primary scenario
            builder.SetToastScenario(ToastScenario.Alarm);

            // For example, Alarm3 gives "ms-winsoundevent:Notification.Looping.Alarm3".
            builder.AddAudio(new Uri($@"ms-winsoundevent:Notification.Looping.{alarmType}"));

            // Cleanup remove all the existing AutoInstall alerts, there should be only one
            ToastNotificationManagerCompat.History.RemoveGroup("AutoInstall");

            // The group and tag are set here and must match the group cleared just above; if they
            // differ, old prompts are not removed.
            var customizeToast = new CustomizeToast(toast =>
            {
                toast.Tag = jobId;
                toast.Group = "AutoInstall";
                // The toast is dropped from the notification center one minute after it is shown.
                toast.ExpirationTime = DateTimeOffset.Now.AddMinutes(1);
            });

            builder.Show(customizeToast);
        }

        /// <summary>
        /// Showing Progress indicator with text for current progress
        /// </summary>
        /// <param name="title"></param>
        /// <param name="message"></param>
        /// <param name="jobId"></param>
        public void ShowProgressNotification(string title, string message, string jobId)
        {
            // Construct the toast content
            var toastContent = new ToastContentBuilder()
                .AddText(title)
                .AddText(message)
                .AddAttributionText("Auto Installing in...")
                .AddVisualChild(new AdaptiveProgressBar()
                {
                    Title = "Expiring in ",
                    Value = new BindableProgressBarValue("progressValue"),
                    ValueStringOverride = new BindableString("progressValueString"),
                    Status = new BindableString("progressStatus")
                });

            // Tag and group must stay "jobId" and "installCountdown" to match what UpdateProgress
            // passes, or updates will not find this toast.
            var customizeToast = new CustomizeToast((toast) =>
            {
                // Assign the tag and group
                // Here we use jobId to differentiate each task's notification
                toast.Tag = jobId;
                // UpdateProgress uses this same group string.
                toast.Group = "installCountdown";

                // Provide some initial values
                toast.Data = new NotificationData
                {
                    SequenceNumber = _sequence++
                };
                // Starts with the bar full, showing "60 minutes" and "Waiting"; the bindings above
                // are filled from these keys.
                toast.Data.Values["progressValue"] = "1.0";
                toast.Data.Values["progressValueString"] = "60 minutes";
                toast.Data.Values["progressStatus"] = "Waiting";
            });

            // Finally show the Toast Notification
            toastContent.Show(customizeToast);
        }

        /// <summary>
        /// Update progress when timer updated
        /// </summary>
        /// <param name="value"></param>
        /// <param name="valueString"></param>
        /// <param name="status"></param>
        /// <param name="jobId"></param>
        public void UpdateProgress(string value, string valueString, string status, string jobId)
        {
            // Construct the data
            var data = new NotificationData();

            // SequenceNumber determines whether the newest data is used for the update; if
            // it is lower than the current notification's value the progress will not be updated
            data.SequenceNumber = _sequence++;

            // Assign new values
            data.Values["progressValue"] = value;
            // Value and valueString are always sent as given; an empty status keeps the status
            // already shown.
            data.Values["progressValueString"] = valueString;

            // If there is a need to update the progress status (other fields will still update)
            if (!string.IsNullOrEmpty(status))
                data.Values["progressStatus"] = status;

            // Update
            ToastNotificationManagerCompat.CreateToastNotifier().Update(data, jobId, "installCountdown");
        }
    }
}
