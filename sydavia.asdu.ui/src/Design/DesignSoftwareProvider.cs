/*
 * Supplies a fixed list of six software entries for the package screens and implements the
 * provider and notification contracts with members that do nothing. GetSoftware builds a new
 * collection on every call, so each caller gets its own model instances. No state is shared
 * between members: the properties are plain auto-properties, PropertyChanged is never raised, and
 * neither handler property is invoked here, so no call order matters.
 */
namespace sydavia.asdu.ui.Design
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;

    using sydavia.asdu.ui.Model;

    using Enums = sydavia.asdu.common.Enums;

    public class DesignSoftwareProvider : ISoftwareProvider, INotifyPropertyChanged, INotificationService
    {
        /// <summary>
        /// Every entry reuses this one text as FindOutMoreContent, so the detail pane shows the
        /// same content whichever item is selected.
        /// </summary>
        private const string FindOutMore = "Could be HTML, XAML, RTF, MD...";

        private const string ReleaseNotes = "Best release yet!";

        /// <summary>
        /// Nothing in this class invokes this handler, so subscribers never receive a package
        /// status string.
        /// </summary>
        public EventHandler<string> PackageStatusEventHandler { get; set; }

        /// <summary>
        /// Each model is built with a null constructor argument. The states cover UpdatesAvailable
        /// four times and NotInstalled and Downloaded once each. The result
        /// is an ObservableCollection returned as IEnumerable.
        /// </summary>
        public IEnumerable<SoftwareModel> GetSoftware()
        {
            return new ObservableCollection<SoftwareModel>
                       {
                           new SoftwareModel(null)
                               {
                                   // Only this entry sets UpdatesVersion. Its Version 2.0.0 is
                                   // higher than its UpdatesVersion 1.0.0, and the other entries
                                   // leave UpdatesVersion unset.
                                   Title = "Awesome",
                                   Description = "This SoftwareViewModel is awesome!", 
                                   ReleaseNotes = ReleaseNotes, 
                                   FindOutMoreContent = FindOutMore, 
                                   State =
                                       Enums.SoftwareStates.UpdatesAvailable, 
                                   Version = "2.0.0", 
                                   UpdatesVersion ="1.0.0"
                               }, 
                           new SoftwareModel(null)
                               {
                                   Title = "Cool", 
                                   Description = "This SoftwareViewModel is cool!", 
                                   ReleaseNotes = ReleaseNotes, 
                                   FindOutMoreContent = FindOutMore, 
                                   State =
                                       Enums.SoftwareStates.UpdatesAvailable, Version = "1.0.0"
                               }, 
                           new SoftwareModel(null)
                               {
                                   Title = "Eh", 
                                   Description = "Take it or leave it!", 
                                   ReleaseNotes = ReleaseNotes, 
                                   FindOutMoreContent = FindOutMore, 
                                   State =
                                       Enums.SoftwareStates.NotInstalled, 
                                   Version = "1.0.0"
                               }, 
                           new SoftwareModel(null)
                               {
                                   Title = "Installed", 
                                   Description = "I'm installed!",
                                   State =
                                       Enums.SoftwareStates.UpdatesAvailable, 
                                   ReleaseNotes = ReleaseNotes, 
                                   FindOutMoreContent = FindOutMore, 
                                   Version = "1.0.0"
                               }, 
                           new SoftwareModel(null)
                               {
                                   Title = "Downloaded", 
                                   Description = "I'm Downloaded!", 
                                   State = Enums.SoftwareStates.Downloaded, 
                                   ReleaseNotes = ReleaseNotes, 
                                   FindOutMoreContent = FindOutMore, 
                                   Version = "1.0.0"
                               }, 
                           new SoftwareModel(null)
                               {
                                   Title = "GotUpdates", 
                                   Description = "I got updates!", 
                                   State = Enums.SoftwareStates.UpdatesAvailable, 
                                   ReleaseNotes = ReleaseNotes, 
                                   FindOutMoreContent = FindOutMore, 
                                   Version = "1.0.0"
                               }
                       };
        }

        /// <summary>
        /// Never invoked here, so a bound list only ever shows what GetSoftware first returned.
        /// </summary>
        public EventHandler<SoftwareListUpdateEventArg> SoftwareUpdatedEventHandler { get; set; }

        /// <summary>
        /// Returns at once whether waitOnResponse is true or false.
        /// </summary>
        public void CheckForUpdates(bool waitOnResponse)
        {
        }

        /// <summary>
        /// Never raised, so bindings read IsAvailable and SendNotifications only once and miss
        /// later changes.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Always true, so any view that depends on availability treats the provider as reachable.
        /// </summary>
        public bool IsAvailable
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Every argument is ignored and nothing is shown.
        /// </summary>
        public void ShowNotificationMessage(
            string sender,
            string title, 
            string message, 
            Enums.SoftwareNotificationType type, 
            string action,
            string softwareId)
        {
        }

        /// <summary>
        /// The stored value is never read here, so it has no effect on either
        /// ShowNotificationMessage overload.
        /// </summary>
        public bool SendNotifications { get; set; }

        /// <summary>
        /// The toast arguments are discarded.
        /// </summary>
        public void AppNotificationResponse(Microsoft.Toolkit.Uwp.Notifications.ToastArguments args)
        {
        }

        /// <summary>
        /// Also ignores its arguments, and neither overload calls the other.
        /// </summary>
        public void ShowNotificationMessage(
            string title,
            string message,
            Enums.SoftwareNotificationType type)
        {
        }

        /// <summary>
        /// Returns with no effect.
        /// </summary>
        public void UpdateCheckForPackageInstall()
        {
        }

        /// <summary>
        /// Returns with no effect, so installs and removals are never detected.
        /// </summary>
        public void CheckForInstallChanges()
        {
        }
    }
}
