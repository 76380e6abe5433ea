/*
 * States of a component version, shared by the service and the tray app.
 */
namespace sydavia.asdu.common.Enums
{
    /// <summary>
    /// State of a component version as the service reports it and the tray app shows it. The
    /// "UpdatesAvailable" forms are for a newer version of an installed component; Pending*,
    /// Downloading* and Installing* are the in-progress states.
    /// </summary>
    public enum SoftwareStates
    {
        /// <summary>Not installed; its installer is not downloaded.</summary>
        NotInstalled,
        /// <summary>Not installed; its installer is in the downloads folder.</summary>
        Downloaded,
        /// <summary>A newer version of an installed component; not downloaded.</summary>
        UpdatesAvailable,
        /// <summary>A newer version of an installed component; downloaded.</summary>
        DownloadedUpdatesAvailable,
        Installed,
        /// <summary>A download is needed (and queued) before the action can go on.</summary>
        PendingDownload,
        PendingInstall,
        Downloading,
        DownloadingUpdatesAvailable,
        Installing,
        InstallingUpdatesAvailable,
        Mounted
    }
}
