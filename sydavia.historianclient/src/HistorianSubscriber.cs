/*
 * Queries and pages historian events over the message hub, and raises OnEventsReceived with each
 * batch that comes back. Once connected, it asks for the first page of all events. RequestEvents
 * starts a new filtered query at page 0. Each geteventsresponse stores the service's next-page
 * filter in _nextPage, which GetNextPage, IsNextPageAvailable and NextPageSize read, so paging
 * follows whichever query was answered last. An addeventresponse is forwarded as a one-event
 * batch.
 */
using System;
using System.Collections.Generic;
using sydavia.historian.contract;
using sydavia.historian.contract.Messaging.v1;
using MessageHubAgent;
using MessageHubAgent.Messaging;
using MessageHubCommon;

namespace sydavia.historianclient
{
    public class HistorianSubscriber : MessageAgentBase, IHistorianSubscriber
    {
        /// <summary>
        /// Holds the filter for the following page as returned by the service. Null means no query
        /// has been answered yet or the last page has been reached.
        /// </summary>
        private EventsFilterV1 _nextPage;
        /// <summary>
        /// Page size for the first page of each query that this class starts.
        /// </summary>
        private const uint DefaultPageSize = 20;

        /// <summary>
        /// Set to an empty map; replies are matched by name in ReceivedMessage instead.
        /// </summary>
        protected override Dictionary<string, Func<MessageParams, HubMessageBase>> Messages { get; }
        public event EventHandler<HistorianEventArgs> OnEventsReceived;

        public HistorianSubscriber(string name, IMessageClientFactory messageClientFactory) : base(messageClientFactory,
            new AgentConfiguration(name), new Logger(typeof(HistorianSubscriber)))
        {
            Name = name;
            Messages = new Dictionary<string, Func<MessageParams, HubMessageBase>>();
        }

        public void Start()
        {
            // The first page request goes out from OnConnected, not from here.
            ConnectAsync();
        }

        public void Stop()
        {
            // Handlers are cleared before the client stops, so responses that arrive during
            // shutdown raise nothing.
            OnEventsReceived = null;
            MessageClient.Stop();
        }

        public void RequestEvents(string component, string version, string category, EventSeverity severity,
            DateTime? startDate, DateTime? endDate)
        {
            // Always starts at page 0 with 20 events per page. Its reply replaces _nextPage, so
            // any earlier paging position is lost.
            var message = new GetEventsMsgV1
            {
                Filter = new EventsFilterV1
                {
                    Page = 0,
                    PageSize = DefaultPageSize,
                    Component = component,
                    Version = version,
                    Category = category,
                    Severity = severity,
                    StartDate = startDate,
                    EndDate = endDate
                }
            };
            // Dropped without notice if the client is not connected.
            TrySendMessage(message);
        }

        protected override void OnConnected()
        {
            base.OnConnected();
            // Debug severity with every other filter null asks for the newest events of any kind.
            var message = new GetEventsMsgV1
            {
                Filter = new EventsFilterV1
                {
                    Page = 0,
                    PageSize = DefaultPageSize,
                    Severity = EventSeverity.Debug,
                    Component = null,
                    Version = null,
                    Category = null,
                    StartDate = null,
                    EndDate = null
                }
            };
            // Sends directly, skipping TrySendMessage's connection check, since this runs on
            // connect.
            SendMessage(message);
        }

        private void TrySendMessage(HubMessageBase message)
        {
            // Messages are discarded, not queued, while the status is anything other than
            // Connected.
            if (MessageClient.Status != AgentStatus.Connected)
                return;
            if (message != null)
                SendMessage(message);
        }

        protected override void ReceivedMessage(MessageParams msg)
        {
            // Every incoming message is written to the console, including ones that neither case
            // handles.
            Console.WriteLine("HS: " + msg);

            switch (msg.MsgBase.Message)
            {
                case "addeventresponse":
                    var addEventResponse = msg.GetMessage<AddEventResponseMsgV1>();
                    // The sender argument is null, so handlers cannot tell which subscriber raised
                    // the event.
                    OnEventsReceived?.Invoke(null, new HistorianEventArgs(addEventResponse.Event));
                    break;

                case "geteventsresponse":
                    var getEventsResponse = msg.GetMessage<GetEventsResponseMsgV1>();
                    // Overwritten on each response, so a null next page from the service ends
                    // paging; set before the handlers run, so they see the new state.
                    _nextPage = getEventsResponse.NextPage;
                    OnEventsReceived?.Invoke(null, new HistorianEventArgs(getEventsResponse.Events));
                    break;
            }
        }

        public void GetNextPage()
        {
            // Does nothing when no next page is stored. Otherwise it sends the service's filter
            // exactly as received.
            if (_nextPage != null)
                SendMessage(new GetEventsMsgV1 {Filter = _nextPage});
        }

        /// <summary>
        /// Example: before any response, or after the last page, _nextPage is null, so this returns
        /// 20.
        /// </summary>
        public uint NextPageSize => _nextPage?.PageSize ?? DefaultPageSize;

        public bool IsNextPageAvailable()
        {
            return _nextPage != null;
        }

        /// <summary>
        /// Builds the same message as the publisher's AddEvent, but sends it only while connected,
        /// with no error logging.
        /// </summary>
        public void AddEvent(Guid componentId, string softwareName, string machineName, string version, DateTime date,
            string category, EventSeverity severity, string title, string description)
        {
            TrySendMessage(new AddEventMsgV1
            {
                ComponentId = componentId,
                SoftwareSource = softwareName,
                MachineName = machineName,
                Version = version,
                Date = date,
                Category = category,
                Severity = severity,
                Summary = title,
                Details = description
            });
        }

        public void RemoveEvents(Guid componentId, string version)
        {
            // Asks the service to remove the events matching this component id and version. It is
            // not sent unless the client is connected.
            TrySendMessage(new RemoveEventsMsgV1
            {
                ComponentId = componentId,
                Version = version
            });
        }

        /// <summary>
        /// Set once in the constructor and never changed.
        /// </summary>
        public override string Name { get; }
    }
}
