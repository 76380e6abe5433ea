using System;
using sydavia.historian.contract;

namespace sydavia.historianclient
{
    public interface IHistorianSubscriber
    {
        void Start();
        void Stop();

        void RequestEvents(string component, string version, string category, EventSeverity severity,
            DateTime? startDate, DateTime? endDate);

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
