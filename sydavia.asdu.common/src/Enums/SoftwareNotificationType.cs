/*
 * Kinds of notifications the service sends to the tray app.
 */
namespace sydavia.asdu.common.Enums
{
    /// <summary>
    /// Kind of a notification sent to the tray app; it picks the toast's icon, and the Retry
    /// kinds add Retry and Dismiss buttons.
    /// </summary>
    public enum SoftwareNotificationType
    {
        None,
        Information,
        Warning,
        Error,
        Success,
        InformationRetry,
        WarningRetry,
        ErrorRetry,
        SuccessRetry
    }
}
