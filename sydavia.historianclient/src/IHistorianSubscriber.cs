using System;
using sydavia.historian.contract;

namespace sydavia.historianclient
{
    public interface IHistorianSubscriber
    {
        void Start();
        void Stop();

        /// <summary>
        /// With no arguments: the newest events unfiltered (Debug matches any severity).
        /// </summary>
        void RequestEvents(string component = null, string version = null, string category = null,
            EventSeverity severity = EventSeverity.Debug, DateTime? startDate = null, DateTime? endDate = null);

        /// <summary>
        /// Has no effect unless IsNextPageAvailable returns true.
        /// </summary>
        void GetNextPage();
        bool IsNextPageAvailable();
        uint NextPageSize { get; }
        /// <summary>
        /// Raised for page results and for each newly added event; the sender is always null.
        /// </summary>
        event EventHandler<HistorianEventArgs> OnEventsReceived;
    }
}
