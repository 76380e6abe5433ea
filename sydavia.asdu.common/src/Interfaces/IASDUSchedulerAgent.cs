/*
 * Defines the outgoing messages an ASDU agent sends through the scheduler hub: user notifications,
 * component state changes, component lists, installer runs, auto-installation notices and
 * user-mode file copy requests. It extends ISchedulerHubAgent, so implementations also carry the
 * hub agent contract.
 */
using System.Collections.Generic;
using sydavia.asdu.common.Enums;
using sydavia.scheduler.common;

namespace sydavia.asdu.common.Interfaces
{
    public interface IASDUSchedulerAgent : ISchedulerHubAgent
    {
        void SendNotification(string componentId, string componentVersion, SoftwareNotificationType type, string msg, string title, SoftwareTaskTypes nextTask, object context = null);
        void SoftwareStateChanged(string componentId, string componentVersion, SoftwareStates state, object context = null);

        void SendComponentList(IEnumerable<ISoftwareComponent> installList, object context);
        
        /// <summary>
        /// Unlike the other methods, this one takes the component id as a Guid rather than a
        /// string.
        /// </summary>
        void SendRunInstaller(System.Guid componentId, string componentVersion, string filePath, string arguments, object context);

        void SendAutoInstallationNotification(string msg, string title, string jobChainId, object context = null);

        /// <summary>
        /// The four user-mode copy methods share a copyRequestId, which ties a cancel or proceed
        /// message to its pull or push.
        /// </summary>
        void SendUserModePull(System.Guid copyRequestId, string sourceName, string destinationFilePath);
        void SendUserModePullCancel(System.Guid copyRequestId);
        void SendUserModePullProceed(System.Guid copyRequestId, bool proceed);
        void SendUserModePush(System.Guid copyRequestId, string sourceFilePath, string destinationName, string hash);
    }
}
