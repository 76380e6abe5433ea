/*
 * Exposes scheduler configurations for update checks, downloads, cleanup, install checks and
 * unattended installs, plus a tray-launch flag.
 */
using System;
using sydavia.scheduler.common;

namespace sydavia.asdu.common.Interfaces
{
    public interface ISchedulerConfigurationService
    {
        ASDUDownloadConfiguration UpdateCheckConfiguration { get; }
        ASDUDownloadConfiguration DownloadConfiguration { get; }
        JobConfiguration CleanupConfiguration { get; }
        InstallCheckConfiguration InstallCheckConfiguration { get; }
        UnattendedInstallSchedulerConfiguration UnattendedInstallSchedulerConfiguration { get; }
        /// <summary>
        /// This is the only settable member, so callers can attach a handler.
        /// </summary>
        EventHandler UpdatesReadHandler { get; set; }

        bool LaunchTrayApplicationOnStart { get; }
    }
}
