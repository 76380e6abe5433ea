/*
 * Reply to an add-event request under version 1 and the addeventresponse name, carrying a success
 * flag and the event as a HistorianEventV1.
 */
using MessageHubCommon;
using Newtonsoft.Json;

namespace sydavia.historian.contract.Messaging.v1
{
    public class AddEventResponseMsgV1 : HubMessageResponseBase
    {
        public AddEventResponseMsgV1() : base(Versions.Ver1, MessageNames.AddEventResponse)
        {
        }

        [JsonProperty("succeeded")]
        public bool Succeeded { get; set; }

        [JsonProperty("event")]
        public HistorianEventV1 Event { get; set; }
    }
}
