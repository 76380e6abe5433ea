/*
 * Request to remove events, identified by a component Guid and a version string, sent under
 * version 1 and the removeevents name.
 */
using System;
using MessageHubCommon;
using Newtonsoft.Json;

namespace sydavia.historian.contract.Messaging.v1
{
    public class RemoveEventsMsgV1 : HubMessageBase
    {
        public RemoveEventsMsgV1() : base(Versions.Ver1, MessageNames.RemoveEvents)
        {
        }

        [JsonProperty("compid")]
        public Guid ComponentId { get; set; }

        [JsonProperty("ver")]
        public string Version { get; set; }
    }
}
