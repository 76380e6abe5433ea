/*
 * Fetches historian events through an injected subscriber and shows them in an observable list.
 * The constructor attaches the received-events handler and then starts the subscriber.
 * FilterCommand clears the list and requests events using the current filter properties, and
 * NextPageCommand asks the subscriber for more. Each received batch is sent to the UI thread,
 * converted to Event objects, and appended unless an event with the same key is already listed.
 * Cleanup and Dispose both stop the subscriber.
 */
using System;
using System.Collections.ObjectModel;
using sydavia.historianclient;
using sydavia.historian.contract;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using System.Collections.Generic;
using sydavia.asdu.ui.Model;
using sydavia.common.ui.Model;
using sydavia.historian.contract.Messaging.v1;

namespace sydavia.asdu.ui.ViewModel.Configuration
{
    public class EventViewerFilter
    {
        public Guid ComponentId { get; set; }

        public string Version { get; set; }

    }

    public class Event : IEquatable<Event>
    {
        /// <summary>
        /// Equality uses EventKey alone, so Events.Contains treats two events with the same key as
        /// duplicates even when their other fields differ; a null other is never equal.
        /// </summary>
        public bool Equals(Event other) => EventKey == other?.EventKey;

        public int EventKey { get; set; }

        public DateTime Date { get; set; }

        public Guid Id { get; set; }

        public string Version { get; set; }

        public string Source { get; set; }

        public string Computer { get; set; }

        public EventSeverity Severity { get; set; }

        public string Category { get; set; }

        public string Summary { get; set; }

        public string Details { get; set; }
    }

    public class EventViewerViewModel : ViewModelBase, IDisposable
    {
        private readonly IHistorianSubscriber _historianSubscriber;
        private readonly IOnUiThread _onUiThread;

        public RelayCommand NextPageCommand { get; }

        public ObservableCollection<Event> Events { get; } = new ObservableCollection<Event>();

        public EventViewerViewModel(
            INavigationService navigate,
            IOnUiThread onUiThread,
            IHistorianSubscriber historianSubscriber)
        {
            _onUiThread = onUiThread;
            _historianSubscriber = historianSubscriber;
            // The handler is attached before Start, so batches raised after the subscriber starts
            // reach it.
            _historianSubscriber.OnEventsReceived += HistorianSubscriber_OnEventsReceived;

            // CanGetNextPage is only re-queried when a received batch calls
            // RaiseCanExecuteChanged.
            NextPageCommand = new RelayCommand(GetNextPage, CanGetNextPage);
            FilterCommand = new RelayCommand(ApplyFilters);

            _historianSubscriber.Start();
        }

        /// <summary>
        /// Holds the first event that the latest batch actually added, or null when that batch
        /// added nothing new.
        /// </summary>
        public Event NextPageEvent { get; set; }

        /// <summary>
        /// The filters the page sends with a new request (FilterCommand); empty text, Debug and no
        /// date match everything.
        /// </summary>
        public string ComponentFilter { get; set; }
        public string VersionFilter { get; set; }
        public string CategoryFilter { get; set; }
        /// <summary>
        /// Debug is the default severity, so no severity is filtered out until the user picks one.
        /// </summary>
        public EventSeverity SeverityFilter { get; set; } = EventSeverity.Debug;
        public DateTime? StartDateFilter { get; set; }
        public DateTime? EndDateFilter { get; set; }
        public Array Severities => Enum.GetValues(typeof(EventSeverity));
        public RelayCommand FilterCommand { get; }

        private bool CanGetNextPage()
        {
            return _historianSubscriber.IsNextPageAvailable();
        }

        private void ApplyFilters()
        {
            PopulateEvents();
        }

        private void PopulateEvents() 
        {
            // The list is cleared before the new request, so only results for the current filters
            // are shown and the duplicate check does not drop them.
            _onUiThread.Run(Events.Clear);
            _historianSubscriber.RequestEvents(ComponentFilter, VersionFilter, CategoryFilter, SeverityFilter, StartDateFilter, EndDateFilter);
        }

        public void GetNextPage()
        {
            _historianSubscriber.GetNextPage();
        }

        private void HistorianSubscriber_OnEventsReceived(object sender, HistorianEventArgs e)
        {
            // Events is bound to the view, so building and adding entries goes through _onUiThread
            // rather than running on the subscriber's calling thread.
            _onUiThread.Run(() => EventsReceivedOnUiThread(e.Events));
        }

        private void EventsReceivedOnUiThread(IEnumerable<HistorianEventV1> events)
        {
            // A null batch leaves both the list and NextPageEvent unchanged.
            if (events == null)
                return;

            NextPageEvent = null;
            foreach (var evt in events)
            {
                var e = BuildEvent(evt);
                // For example, if the list holds keys 5 and 6 and a batch brings 6 and 7, only 7
                // is added and it becomes NextPageEvent. Contains is a linear scan of the whole
                // list.
                if (Events.Contains(e)) continue;

                if (NextPageEvent == null)
                {
                    NextPageEvent = e;
                }

                Events.Add(e);
            }

            // After each batch, the page command re-checks IsNextPageAvailable so the button's
            // enabled state follows the subscriber.
            NextPageCommand.RaiseCanExecuteChanged();
        }

        private Event BuildEvent(HistorianEventV1 evt)
        {
            return new Event
            {
                EventKey = evt.EventKey,
                Date = evt.Date,
                Id = evt.ComponentId,
                Version = evt.Version,
                Source = evt.SoftwareSource,
                Computer = evt.MachineName,
                Category = evt.Category,
                Severity = evt.Severity,
                Summary = evt.Summary,
                Details = evt.Details
            };
        }

        public override void Cleanup()
        {
            _historianSubscriber?.Stop();
            base.Cleanup();
        }

        #region IDisposable Support

        private bool disposedValue = false;

        protected virtual void Dispose(bool disposing)
        {
            // This flag limits Stop to the first Dispose call. Cleanup calls Stop on its own,
            // without checking the flag.
            if (!disposedValue)
            {
                if (disposing)
                {
                    _historianSubscriber?.Stop();
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
    }
}
