/*
 * Describes a source of software entries that checks for updates, reports list changes through a
 * settable handler, shows notification messages, and also carries the members of
 * INotificationService.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using sydavia.asdu.common.Enums;

namespace sydavia.asdu.ui.Model
{
    public interface ISoftwareProvider : INotifyPropertyChanged, INotificationService
    {
        IEnumerable<SoftwareModel> GetSoftware();
        EventHandler<SoftwareListUpdateEventArg> SoftwareUpdatedEventHandler { get; set; }
        void CheckForUpdates(bool waitOnResponse);
        bool IsAvailable { get; }
        void ShowNotificationMessage(string sender, string title, string message, SoftwareNotificationType type, string action, string softwareId = null);
    }
}
