/*
 * Declares a switch for sending notifications and a handler that receives a toast's activation
 * arguments.
 */
using sydavia.asdu.common.Enums;
using Microsoft.Toolkit.Uwp.Notifications;

namespace sydavia.asdu.ui.Model
{
    public interface INotificationService
    {
        bool SendNotifications { get; set; }
        void AppNotificationResponse(ToastArguments args);
    }
}
