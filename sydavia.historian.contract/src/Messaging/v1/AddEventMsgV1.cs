/*
 * Request message carrying one new event: component Guid and version, time, severity, summary,
 * details, machine, software source and category. It hands contract version 1 and the addevent
 * name to its hub base class.
 */
using System;
using MessageHubCommon;
using Newtonsoft.Json;

namespace sydavia.historian.contract.Messaging.v1
{
    public class AddEventMsgV1 : HubMessageBase
    {
        public AddEventMsgV1() : base(Versions.Ver1, MessageNames.AddEvent)
        {
        }

        [JsonProperty("compid")]
        public Guid ComponentId { get; set; }

        [JsonProperty("ver")]
        public string Version { get; set; }

        [JsonProperty("date")]
        public DateTime Date { get; set; }

        [JsonProperty("severity")]
        public EventSeverity Severity { get; set; }

        [JsonProperty("summary")]
        public string Summary { get; set; }

        [JsonProperty("details")]
        public string Details { get; set; }

        /// <summary>
        /// Serialized under this capitalised key, unlike the lowercase keys around it.
        /// </summary>
        [JsonProperty("MachineName")]
        public string MachineName { get; set; }
        
        [JsonProperty("softwaresource")]
        public string SoftwareSource { get; set; }
        
        [JsonProperty("category")]
        public string Category { get; set; }
        
    }
}
