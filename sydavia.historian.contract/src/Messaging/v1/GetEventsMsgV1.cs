/*
 * Request for a page of events, sent under version 1 and the getevents name with one
 * EventsFilterV1.
 */
using MessageHubCommon;
using Newtonsoft.Json;

namespace sydavia.historian.contract.Messaging.v1
{
    public class GetEventsMsgV1 : HubMessageBase
    {
        public GetEventsMsgV1() : base(Versions.Ver1, MessageNames.GetEvents)
        {
        }

        [JsonProperty("filter")]
        public EventsFilterV1 Filter { get; set; }
    }
}
