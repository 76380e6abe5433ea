/*
 * Reply to a get-events request: the page description, the events returned and a filter for the
 * next page.
 */
using System.Collections.Generic;
using MessageHubCommon;
using Newtonsoft.Json;

namespace sydavia.historian.contract.Messaging.v1
{
    public class GetEventsResponseMsgV1 : HubMessageResponseBase
    {
        public GetEventsResponseMsgV1() : base(Versions.Ver1, MessageNames.GetEventsResponse)
        {
        }

        [JsonProperty("pageinfo")]
        public PageableV1 PageInfo { get; set; }
        
        [JsonProperty("events")]
        public List<HistorianEventV1> Events { get; set; }
        
        /// <summary>
        /// Typed as the base filter, so it can hold a NextPageFilterV1.
        /// </summary>
        [JsonProperty("nextpage")]
        public EventsFilterV1 NextPage { get; set; }
    }
}
