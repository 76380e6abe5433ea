/*
 * Connects to a message hub as an agent, keeps a dictionary of software components built from
 * component-list messages, and turns hub notifications into Windows toast notifications. The
 * Messages table maps lowercase message names to private handlers, which update SoftwareModel
 * entries and raise SoftwareUpdatedEventHandler. Toast bodies and buttons carry sender, action,
 * softwareId or jobId arguments that come back through AppNotificationResponse, which runs model
 * commands or replies to the hub. Connection callbacks drive IsAvailable and request the full
 * list, and the arrival of that list also releases a waiting CheckForUpdates call.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using sydavia.asdu.common.Enums;
using sydavia.asdu.contract;
using sydavia.asdu.contract.v1;
using sydavia.asdu.ui.Properties;
using sydavia.asdu.ui.View;
using sydavia.cloud.common;
using GalaSoft.MvvmLight.Messaging;
using H.NotifyIcon;
using MessageHubAgent;
using MessageHubAgent.Messaging;
using MessageHubCommon;
using Microsoft.Toolkit.Uwp.Notifications;
using Ninject;
using Windows.UI.Notifications;

namespace sydavia.asdu.ui.Model
{
    public class SoftwareProvider : MessageAgentBase, ISoftwareProvider, INotificationService
    {
        /// <summary>
        /// Entries are stored under component.Id in UpdateSoftwareList. The handlers that index
        /// this dictionary directly throw KeyNotFoundException for an Id it does not hold.
        /// </summary>
        private readonly Dictionary<string, SoftwareModel> _software;
        private TaskbarIcon _notifyIcon;
        /// <summary>
        /// Created signalled. FullComponentListReceived sets it, and CheckForUpdates resets it and
        /// then waits on it; being an AutoResetEvent, it clears itself again after a successful
        /// wait.
        /// </summary>
        private readonly AutoResetEvent _updateCheckEvent;
        private bool _isAvailable;
        /// <summary>
        /// Ninject fills this by property injection after the constructor has run, and by then the
        /// constructor has already started ConnectAsync.
        /// </summary>
        [Inject]
        public IFileValidation ValidationTools { get; set; }

        public bool IsAvailable
        {
            get { return _isAvailable; }
            // PropertyChanged is raised only when the value actually changes, so the repeated true
            // assignments from the notification handlers raise no extra events.
            private set
            {
                if (_isAvailable == value)
                    return;

                _isAvailable = value;
                OnPropertyChanged("IsAvailable");
            }
        }

        /// <summary>
        /// App toast notification actions handled here.
        /// </summary>
        /// <param name="args"></param>
        public void AppNotificationResponse(ToastArguments args)
        {
            // A sender argument naming anything other than SoftwareProvider (in any case) makes
            // the method return. A toast with no sender argument is still handled.
            string sender;
            if (args.TryGetValue("sender", out sender))
            {
                if (!sender.Equals("SoftwareProvider", StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }
            }

            // Obtain the action that the user invoked
            string action;
            // Toasts that carry no action argument stop here; the body of a retry toast is one of
            // them.
            if (!args.TryGetValue("action", out action))
                return;

            switch (action)
            {
                case "ShowMainWindow":
                    // The tray icon is looked up once in application resources and then cached.
                    // FindResource throws if no NotifyIcon resource exists.
                    if (_notifyIcon == null)
                    {
                        _notifyIcon = (TaskbarIcon)Application.Current.FindResource("NotifyIcon");
                    }

                    // Runs the icon's double-click command synchronously on the UI thread.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        _notifyIcon?.DoubleClickCommand.Execute(null);
                    });
                    break;

                case "Install":
                case "Download":
                    // Both actions run the same command on the model, and an absent or unknown
                    // softwareId gives null, so nothing happens. For example, a notification whose
                    // NextTask name is Install arrives here carrying that notification's Id.
                    FindSoftware(args.Get("softwareId"))?.Execute();
                    break;

                // The Dismiss button of retry toasts sends this action.
                case "cancel":
                    FindSoftware(args.Get("softwareId"))?.Cancel();
                    break;
                
                // The body click maps to now, Snooze to onehour and Dismiss to nexttime, matching
                // the arguments set in ShowAutoInstallNotification.
                case "auto-install":
                    SendAutoInstallResponse(args.Get("jobId"), "now");
                    break;

                case "auto-snooze":
                    SendAutoInstallResponse(args.Get("jobId"), "onehour");
                    break;

                case "auto-dismiss":
                    SendAutoInstallResponse(args.Get("jobId"), "nexttime");
                    break;
            }
        }

        /// <summary>
        /// Returns null rather than throwing for a null or unknown id, so toast clicks for software
        /// that has since left the list are ignored.
        /// </summary>
        private SoftwareModel FindSoftware(string softwareId)
        {
            if (softwareId == null)
                return null;

            SoftwareModel software;
            return _software.TryGetValue(softwareId, out software) ? software : null;
        }

        /// <summary>
        /// Sends the user's choice for the chained job to the hub. It then removes the toast by the
        /// jobId tag and the AutoInstall group that ShowAutoInstallNotification gave it.
        /// </summary>
        private void SendAutoInstallResponse(string chainedJobId, string action)
        {
            var r = new AutoInstallNotificationResponseMsgV1 {Action = action, ChainedJobId = chainedJobId};
            Logger.Info("Sending automatic installation response: " + r.Action + " " + r.ChainedJobId);
            SendMessage(r);
            ToastNotificationManagerCompat.History.Remove(chainedJobId, "AutoInstall");
        }

        #region ISoftwareProvider Members
        /// <summary>
        /// NotifySoftwareUpdated raises this with the kind of change. It is a settable delegate
        /// property, not an event, so assigning a handler replaces any earlier one.
        /// </summary>
        public EventHandler<SoftwareListUpdateEventArg> SoftwareUpdatedEventHandler { get; set; }
        #endregion

        protected override Dictionary<string, Func<MessageParams, HubMessageBase>> Messages { get; }
        /// <summary>
        /// Handles the user-mode pull and push messages. It is given SendMessage so that its
        /// replies go out through this agent's connection.
        /// </summary>
        private readonly UserModeSystemIoRepositoryMessageHandler _userModeSystemIoRepositoryMessageHandler;

        /// <summary>
        /// When false, the notification and auto-install handlers drop their messages before they
        /// set IsAvailable or show a toast.
        /// </summary>
        public bool SendNotifications { get; set; } = true;

        public SoftwareProvider(IMessageClientFactory clientFactory,
            string name,
            sydavia.asdu.common.Interfaces.ISchedulerConfigurationService configurationService
            ) : base(clientFactory, new AgentConfiguration(name), new MessageHubCommon.Logger(typeof(SoftwareProvider)))
        {
            _userModeSystemIoRepositoryMessageHandler = new UserModeSystemIoRepositoryMessageHandler(configurationService, message => SendMessage(message));

            _software = new Dictionary<string, SoftwareModel>();

            Name = name;

            _updateCheckEvent = new AutoResetEvent(true);

            // Filled before ConnectAsync is started below, so every message name is registered
            // before the connection begins.
            Messages = new Dictionary<string, Func<MessageParams, HubMessageBase>>
            {
                { "getfullcomponentlistresponse", FullComponentListReceived},
                { "componentlistupdated", ComponentListUpdated},
                { "beginsoftwareactionresponse", SoftwareActionResponse},
                { "softwareprogress", SoftwareProgress},
                { "softwarestatechanged", SoftwareStateChanged},
                { "softwareactionerror", SoftwareActionError},
                { "notificationmessage", NotificationMessage},
                { "autoinstallnotification", AutoInstallationNotificationMessage},
                { "runinstallation", RunInstaller},
                { "usermodepull", _userModeSystemIoRepositoryMessageHandler.UserModePull},
                { "usermodepullcancel", _userModeSystemIoRepositoryMessageHandler.UserModePullCancel},
                { "usermodepullproceed", _userModeSystemIoRepositoryMessageHandler.UserModePullProceed},
                { "usermodepush", _userModeSystemIoRepositoryMessageHandler.UserModePush}
            };

            // Started without being awaited; once connected, OnConnected requests the full
            // component list.
            ConnectAsync();
        }

        /// <summary>
        /// Checks the installer's certificate and Authenticode signature, starts it elevated
        /// through the shell, and blocks until it exits. Any failure, such as a rejected signature
        /// or a declined elevation prompt, is logged. An install check for the component is
        /// requested on either path.
        /// </summary>
        private HubMessageBase RunInstaller(MessageParams mp)
        {
            var msg = mp.GetMessage<RunInstallationCommandMsgV1>();
            try
            {
                if (!ValidationTools.IsCertificateValid(new[] { msg.File })
                    || !ValidationTools.IsAuthenticodeValid(msg.File))
                {
                    throw new Exception(Resources.SoftwareProvider_RunInstaller_Invalid_signing_certificate_);
                }

                // The runas verb with UseShellExecute asks Windows to start the file elevated. The
                // working directory is the installer's folder, or empty when the path has no
                // directory part.
                using var p = new Process
                {
                    StartInfo =
                    {
                        UseShellExecute = true,
                        Verb = "runas",
                        Arguments = msg.Arguments,
                        WorkingDirectory = Path.GetDirectoryName(msg.File) ?? "",
                        FileName = msg.File
                    },
                    EnableRaisingEvents = true
                };

                Logger.Info("Running installer " + p.StartInfo.FileName + " " + p.StartInfo.Arguments);
                p.Start();
                // The process object is disposed only after WaitForInstaller returns, because the
                // using declaration lasts to the end of the try block.
                WaitForInstaller(msg);
            }
            catch (Exception e)
            {
                CheckForComponentInstalled(msg.ComponentId, msg.ComponentVersion);
                Logger.Error(e.Message + "\r\n" + e.StackTrace);
            }

            return null;
        }

        public override string Name { get; }

        /// <summary>
        /// Rebuilds the list, then releases any CheckForUpdates call that is waiting on the event.
        /// </summary>
        private HubMessageBase FullComponentListReceived(MessageParams mp)
        {
            UpdateSoftwareList(mp.GetMessage<GetFullComponentsListResponseMsgV1>().Components);

            _updateCheckEvent.Set();
            return null;
        }

        /// <summary>
        /// Goes through the same full merge, so components missing from this message are removed
        /// too.
        /// </summary>
        private HubMessageBase ComponentListUpdated(MessageParams mp)
        {
            UpdateSoftwareList(mp.GetMessage<ComponentListUpdateMsgV1>().Components);

            return null;
        }

        /// <summary>
        /// Records that the action has started: it stores the ActionId, turns progress on and
        /// copies the error text from the response.
        /// </summary>
        private HubMessageBase SoftwareActionResponse(MessageParams mp)
        {
            var msg = mp.GetMessage<BeginSoftwareActionResponseMsgV1>();
            _software[msg.Id].ActionId = msg.ActionId;
            _software[msg.Id].ShowProgress = true;
            _software[msg.Id].ErrorText = msg.ErrorMessage;
            return null;
        }

        /// <summary>
        /// Each progress report also clears any earlier error text.
        /// </summary>
        private HubMessageBase SoftwareProgress(MessageParams mp)
        {
            var msg = mp.GetMessage<SoftwareProgressMsgV1>();

            _software[msg.Id].ActionId = msg.ActionId;
            _software[msg.Id].ShowProgress = true;
            _software[msg.Id].Progress = msg.Percent;
            _software[msg.Id].ErrorText = string.Empty;

            return null;
        }

        /// <summary>
        /// Of the handlers that change one entry, only this one raises SoftwareUpdatedEventHandler.
        /// </summary>
        private HubMessageBase SoftwareStateChanged(MessageParams mp)
        {
            var msg = mp.GetMessage<SoftwareStateChangedMsgV1>();

            _software[msg.Id].State = msg.State;
            NotifySoftwareUpdated(SoftwareListUpdateType.State);

            return null;
        }

        private void NotifySoftwareUpdated(SoftwareListUpdateType updateType)
        {
            SoftwareUpdatedEventHandler?.Invoke(this, new SoftwareListUpdateEventArg {UpdateType = updateType});
        }

        private HubMessageBase SoftwareActionError(MessageParams mp)
        {
            var msg = mp.GetMessage<SoftwareActionErrorMessageV1>();

            // The hub's error message is followed by a fixed resource string.
            _software[msg.Id].ErrorText = msg.ErrorMessage + Resources.SoftwareProvider_SoftwareActionError____see_event_viewer_for_details;
            return null;
        }

        /// <summary>
        /// Shows a hub notification as a toast on the UI thread. A NotifyUpdateCheckFailed task is
        /// the exception: it is reported through SoftwareUpdatedEventHandler instead.
        /// </summary>
        private HubMessageBase NotificationMessage(MessageParams mp)
        {
            if (!SendNotifications)
            {
                return null;
            }
            var notification = mp.GetMessage<NotificationMsgV1>();

            // Invoke blocks this handler until the UI thread has run the block, so IsAvailable and
            // the toast change on that thread.
            Application.Current.Dispatcher.Invoke(() =>
            {
                IsAvailable = true;

                if (notification.NextTask == SoftwareTaskTypes.NotifyUpdateCheckFailed)
                {
                    NotifySoftwareUpdated(SoftwareListUpdateType.UpdateCheckFailed);
                    return;
                }

                // The name of NextTask becomes the toast's action and the notification Id becomes
                // its softwareId, which AppNotificationResponse later uses to find the model.
                ShowNotificationMessage("SoftwareProvider",
                    notification.Title,
                    notification.NotificationMessage,
                    notification.NotificationType,
                    notification.NextTask.ToString(),
                    notification.Id);
            });

            return null;
        }


        /// <summary>
        /// Follows the same pattern for auto-install prompts, keyed by the chained job id instead
        /// of a software id.
        /// </summary>
        private HubMessageBase AutoInstallationNotificationMessage(MessageParams mp)
        {
            if (!SendNotifications)
            {
                return null;
            }

            var notification = mp.GetMessage<AutoInstallNotificationMsgV1>();

            Application.Current.Dispatcher.Invoke(() =>
            {
                IsAvailable = true;

                ShowAutoInstallNotification("SoftwareProvider",
                    notification.Title,
                    notification.NotificationMessage,
                    notification.ChainedJobId);
            });

            return null;
        }

        /// <summary>
        /// Builds the toast for one chained job: clicking its body means install now, and the two
        /// background buttons snooze or dismiss.
        /// </summary>
        public void ShowAutoInstallNotification(string sender, string title, string message, string jobId)
        {
            var builder = new ToastContentBuilder()
                .AddArgument("sender", sender)
                .AddArgument("jobId", jobId)
                .AddArgument("action", "auto-install")
                .AddText(title)
                .AddText(message);

            builder.AddButton(new ToastButton()
                .SetContent("Snooze")
                .AddArgument("sender", sender)
                .AddArgument("action", "auto-snooze")
                .AddArgument("jobId", jobId)
                .SetBackgroundActivation());

            builder.AddButton(new ToastButton()
                .SetContent("Dismiss")
                .AddArgument("sender", sender)
                .AddArgument("action", "auto-dismiss")
                .AddArgument("jobId", jobId)
                .SetBackgroundActivation());

            // The reminder scenario and the looping alarm sound keep the toast visible and audible
            // until the user acts or it expires.
            builder.SetToastScenario(ToastScenario.Reminder);
            builder.AddAudio(new Uri("ms-winsoundevent:Notification.Looping.Alarm9"));

            // Removing any earlier toast with the same tag and group keeps at most one prompt per
            // job.
            ToastNotificationManagerCompat.History.Remove(jobId, "AutoInstall");
            
            // Shown at high priority with a one-minute expiry. Its tag and group match those that
            // SendAutoInstallResponse uses to remove it.
            builder.Show(toast =>
            {
                toast.Tag = jobId;
                toast.Group = "AutoInstall";
                toast.Priority = ToastNotificationPriority.High;
                toast.ExpirationTime = DateTimeOffset.Now.AddMinutes(1);
            });
        }

        /// <summary>
        /// Picks a logo by notification type and sends the Retry variants to the two-button form;
        /// the Success types get no logo override. For example, ErrorRetry uses the error image
        /// with ShowRetryNotificationMessage. The %programdata% token is expanded before the file
        /// URI is built, and an unlisted type throws ArgumentOutOfRangeException.
        /// </summary>
        public void ShowNotificationMessage(string sender, string title, string message, SoftwareNotificationType type, string action, string softwareId)
        {
            Uri appLogo;
            switch (type)
            {
                case SoftwareNotificationType.Error:
                    appLogo = new Uri(Environment.ExpandEnvironmentVariables("file:///%programdata%/SYDAVIA Imaging/Software Manager/toast/images/toast-error.png"));
                    ShowNotificationMessage(sender, title, message, action, softwareId, appLogo);
                    break;
                case SoftwareNotificationType.Warning:
                    appLogo = new Uri(Environment.ExpandEnvironmentVariables("file:///%programdata%/SYDAVIA Imaging/Software Manager/toast/images/toast-warning.png"));
                    ShowNotificationMessage(sender, title, message, action, softwareId, appLogo);
                    break;
                case SoftwareNotificationType.Information:
                    appLogo = new Uri(Environment.ExpandEnvironmentVariables("file:///%programdata%/SYDAVIA Imaging/Software Manager/toast/images/toast-info.png"));
                    ShowNotificationMessage(sender, title, message, action, softwareId, appLogo);
                    break;
                case SoftwareNotificationType.Success:
                    appLogo = null;
                    ShowNotificationMessage(sender, title, message, action, softwareId, appLogo);
                    break;
                case SoftwareNotificationType.ErrorRetry:
                    appLogo = new Uri(Environment.ExpandEnvironmentVariables("file:///%programdata%/SYDAVIA Imaging/Software Manager/toast/images/toast-error.png"));
                    ShowRetryNotificationMessage(sender, title, message, action, softwareId, appLogo);
                    break;
                case SoftwareNotificationType.WarningRetry:
                    appLogo = new Uri(Environment.ExpandEnvironmentVariables("file:///%programdata%/SYDAVIA Imaging/Software Manager/toast/images/toast-warning.png"));
                    ShowRetryNotificationMessage(sender, title, message, action, softwareId, appLogo);
                    break;
                case SoftwareNotificationType.InformationRetry:
                    appLogo = new Uri(Environment.ExpandEnvironmentVariables("file:///%programdata%/SYDAVIA Imaging/Software Manager/toast/images/toast-info.png"));
                    ShowRetryNotificationMessage(sender, title, message, action, softwareId, appLogo);
                    break;
                case SoftwareNotificationType.SuccessRetry:
                    appLogo = null;
                    ShowRetryNotificationMessage(sender, title, message, action, softwareId, appLogo);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }

        /// <summary>
        /// Clicking the body sends the given action back to AppNotificationResponse.
        /// </summary>
        public void ShowNotificationMessage(string sender, string title, string message, string action, string softwareId, Uri appLogoUri)
        {
            var builder = new ToastContentBuilder()
                .AddArgument("sender", sender)
                .AddArgument("action", action)
                .AddText(title)
                .AddText(message);

            if (appLogoUri != null)
            {
                builder.AddAppLogoOverride(appLogoUri, ToastGenericAppLogoCrop.Circle); 
            }


            // With a softwareId, any earlier toast with the same softwareId and sender is removed
            // and the new one is tagged and grouped by that pair, so each component keeps one
            // current toast. Without an id, the toast is untagged and is never replaced.
            if (!string.IsNullOrWhiteSpace(softwareId))
            {
                ToastNotificationManagerCompat.History.Remove(softwareId, sender);
                builder.AddArgument("softwareId", softwareId);
                builder.Show(toast =>
                {
                    toast.Tag = softwareId;
                    toast.Group = sender;
                });
            }
            else
            {
                builder.Show();
            }
        }

        /// <summary>
        /// This function shows one or more retry/cancel button to the toast
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="title"></param>
        /// <param name="message"></param>
        /// <param name="action"></param>
        /// <param name="softwareId"></param>
        /// <param name="appLogoUri"></param>
        private void ShowRetryNotificationMessage(string sender, string title, string message, string action, string softwareId, Uri appLogoUri)
        {
            // The buttons need the id, so a blank softwareId throws back to the caller.
            if (string.IsNullOrWhiteSpace(softwareId))
            {
                throw new InvalidOperationException("Retry Notification Message missing softwareId parameter...notification aborted.");
            }

            // No action argument is added to the toast itself, so a click on its body reaches
            // AppNotificationResponse without one and is ignored.
            var builder = new ToastContentBuilder()
                .AddArgument("sender", sender)
                .AddText(title)
                .AddText(message);

            if (appLogoUri != null)
            {
                builder.AddAppLogoOverride(appLogoUri, ToastGenericAppLogoCrop.Circle);
            }

            // Retry repeats the original action for this softwareId. Dismiss sends cancel, which
            // AppNotificationResponse turns into the model's Cancel.
            builder.AddButton(new ToastButton()
                .SetContent(Resources.Retry_txt)
                .AddArgument("sender", sender)
                .AddArgument("action", action)
                .AddArgument("softwareId", softwareId)
                .SetBackgroundActivation());

            builder.AddButton(new ToastButton()
                .SetContent(Resources.Dismiss_txt)
                .AddArgument("sender", sender)
                .AddArgument("action", "cancel")
                .SetBackgroundActivation());

            // Replaces any earlier toast for the same softwareId and sender, as the plain form
            // does.
            ToastNotificationManagerCompat.History.Remove(softwareId, sender);
            builder.AddArgument("softwareId", softwareId);
            builder.Show(toast =>
            {
                toast.Tag = softwareId;
                toast.Group = sender;
            });
        }

        /// <summary>
        /// Each connection asks for the full component list; the response rebuilds the dictionary
        /// and sets the update-check event.
        /// </summary>
        protected override void OnConnected()
        {
            base.OnConnected();

            //Request the list of current software available for updates
            SendMessage(new GetFullComponentsListMsgV1());

            IsAvailable = true;
        }

        /// <summary>
        /// Repeats the steps of OnConnected after a reconnect.
        /// </summary>
        protected override void OnReconnected()
        {
            base.OnReconnected();

            //Request the list of current software available for updates
            SendMessage(new GetFullComponentsListMsgV1());
            IsAvailable = true;
        }
        /// <summary>
        /// After a disconnect, a CheckForUpdates(true) call reports UpdateCheckFailed instead of
        /// sending a request.
        /// </summary>
        protected override void OnDisconnected()
        {
            base.OnDisconnected();

            IsAvailable = false;
        }

        /// <summary>
        /// Merges a component list into the dictionary, removes entries that are not in it, and
        /// then raises one Add update, even when nothing changed. An empty list removes every
        /// entry.
        /// </summary>
        private void UpdateSoftwareList(IEnumerable<SoftwareComponent> components)
        {
            // Materialised once, because the removal step enumerates the list again for every key.
            var softwareComponents = components.ToList();

            foreach (var component in softwareComponents)
            {
                // The existence test joins ComponentId and Version with an underscore, so version
                // 2.2.3 gives "<ComponentId>_2.2.3". Entries are read and stored under
                // component.Id.
                if (_software.ContainsKey($"{component.ComponentId}_{component.Version}"))
                {
                    var software = _software[component.Id];
                    software.ComponentId = component.ComponentId;
                    software.Title = component.Title ?? string.Empty;
                    software.Description = component.Description ?? string.Empty;
                    software.Executable = component.FileName ?? string.Empty;
                    software.State = component.State;
                    software.SoftwareType = component.Type;
                    software.FindOutMoreContent = component.FindOutMore;
                    software.ReleaseNotes = component.ReleaseNotes;
                    software.Company = component.Company ?? string.Empty;
                    software.Version = component.Version ?? string.Empty;
                    software.Modifiable = component.Modifiable;
                    software.CanRunUnattended = component.CanRunUnattended;
                    software.Version = component.Version ?? string.Empty;
                    software.UpdatesVersion = component.UpdatesVersion;
                }
                else
                {
                    // A new component gets a SoftwareModel bound to this provider, filled with the
                    // same fields as in the update branch.
                    _software[component.Id] = new SoftwareModel(this)
                    {
                        ComponentId = component.ComponentId,
                        Title = component.Title ?? string.Empty,
                        Description = component.Description ?? string.Empty,
                        Executable = component.FileName ?? string.Empty,
                        State = component.State,
                        SoftwareType = component.Type,
                        FindOutMoreContent = component.FindOutMore,
                        ReleaseNotes = component.ReleaseNotes,
                        Company = component.Company ?? string.Empty,
                        Version = component.Version ?? string.Empty,
                        Modifiable = component.Modifiable,
                        CanRunUnattended = component.CanRunUnattended,
                        UpdatesVersion = component.UpdatesVersion
                    };
                }
            }
           
            // A key is kept only if some incoming component formats to the same
            // ComponentId_Version string. The keys are copied with ToList first, because removing
            // entries while enumerating Keys would throw.
            var deleteKeys = _software.Keys.Where(s => softwareComponents.All(c => $"{c.ComponentId}_{c.Version}" != s)).ToList();
            foreach (var key in deleteKeys)
            {
                _software.Remove(key);

            }

            NotifySoftwareUpdated(SoftwareListUpdateType.Add);
        }

        /// <summary>
        /// Returns the dictionary's live value collection, not a copy. If an update adds or removes
        /// entries during enumeration, the enumerator throws InvalidOperationException.
        /// </summary>
        public IEnumerable<SoftwareModel> GetSoftware() => _software.Values;

        #region ISoftwareProvider Members
        /// <summary>
        /// With waitOnResponse false, availability comes from a process check and the call returns
        /// after sending. With true, it uses the connection-driven IsAvailable and blocks for up to
        /// 30 seconds. For example, a false call when no matching process exists sets IsAvailable
        /// to false and only raises UpdateCheckFailed.
        /// </summary>
        public void CheckForUpdates(bool waitOnResponse)
        {
            if (!waitOnResponse)
            {
                IsAvailable = CheckServiceRunning();
            }

            if (IsAvailable)
            {
                NotifySoftwareUpdated(SoftwareListUpdateType.UpdateCheck);
                // Reset before sending so an earlier full-list response does not satisfy this
                // check, and the response to this one, however quick, does.
                if (waitOnResponse) _updateCheckEvent.Reset();
                SendMessage(new BeginSoftwareActionMsgV1
                {
                    ActionType = SoftwareTaskTypes.UpdateCheck
                });

                // wait for check to complete.
                if (!waitOnResponse) return;
                
                // Only FullComponentListReceived sets the event, so the wait ends when a full
                // component list arrives, not on a direct reply to the update-check action. A
                // timeout throws to the caller.
                if (!_updateCheckEvent.WaitOne(30000))
                {
                    throw new TimeoutException("Update Check Response not received within 30 seconds.  Aborting.");
                }
            }
            else
            {
                NotifySoftwareUpdated(SoftwareListUpdateType.UpdateCheckFailed);
            }
        }

        public bool CheckServiceRunning()
        {
            // True when at least one process with this name exists on the local machine.
            return Process.GetProcessesByName("sydavia.scheduler.servicehost").Length > 0;
        }


        public EventHandler<string> PackageStatusEventHandler { get; set; }

        #endregion

        /// <summary>
        /// Asks the hub to check again whether this component version is installed. RunInstaller
        /// requests this after every run, whether it succeeds or fails.
        /// </summary>
        private void CheckForComponentInstalled(Guid componentId, string componentVersion)
        {
            SendMessage(new BeginSoftwareActionMsgV1
            {
                ActionType = SoftwareTaskTypes.InstallCheck,
                ComponentId = componentId,
                ComponentVersion = componentVersion
            });
        }

        /// <summary>
        /// Waits two seconds for the installer to appear, looks it up by its file name without the
        /// extension, and blocks until the first match exits. For example, C:\Temp\setup.exe is
        /// looked up as setup. If no such process is found, the wait is skipped and the install
        /// check is sent at once.
        /// </summary>
        private void WaitForInstaller(RunInstallationCommandMsgV1 msg)
        {

            Thread.Sleep(2000);
            using var exeProcess = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(new FileInfo(msg.File).FullName)).FirstOrDefault();
            exeProcess?.WaitForExit();
            CheckForComponentInstalled(msg.ComponentId, msg.ComponentVersion);
        }
    }
}
