/*
 * Builds one NotificationControlViewModel in the constructor, with a fixed literal title, a
 * two-line message and the Information type. It exposes that object through the read-only Model
 * property, so a view can bind to filled-in values.
 */
using sydavia.asdu.common.Enums;
using sydavia.asdu.ui.ViewModel;

namespace sydavia.asdu.ui.Design
{
    public class DesignNotificationContextProvider
    {
        public NotificationControlViewModel Model { get; }

        public DesignNotificationContextProvider()
        {
            Model = new NotificationControlViewModel
            {
                Title = "Download",
                Message = "DEXCapture\\2.2.3\\SetupCDT_(DEXcapture2.2.3).exe downloaded successfully! \r\nClick here to begin...",
                Type = SoftwareNotificationType.Information
            };
        }
    }
}
