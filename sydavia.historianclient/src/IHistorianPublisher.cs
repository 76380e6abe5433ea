/*
 * Contract for a disposable client that is started, stopped, and used to record one event per
 * AddEvent call.
 */
using System;
using sydavia.historian.contract;
namespace sydavia.historianclient
{
    public interface IHistorianPublisher : IDisposable
    {
        void Start();
        void Stop();
        void AddEvent(Guid componentId, string softwareName, string machineName, string version, DateTime date, string category, EventSeverity severity, string title, string description);
    }
}
