/*
 * One event as sent back in responses: the same data as AddEventMsgV1 plus an integer key, under
 * the same JSON keys, so the two shapes line up field by field.
 */
using System;
using Newtonsoft.Json;

namespace sydavia.historian.contract.Messaging.v1
{

    public class HistorianEventV1
    {
        [JsonProperty("key")] public int EventKey { get; set; }
        
        [JsonProperty("date")]
        public DateTime Date { get; set; }

        [JsonProperty("compid")]
        public Guid ComponentId { get; set; }

        [JsonProperty("ver")]
        public string Version { get; set; }
        
        [JsonProperty("softwaresource")]
        public string SoftwareSource { get; set; }
        
        /// <summary>
        /// Uses the same capitalised key as AddEventMsgV1.
        /// </summary>
        [JsonProperty("MachineName")]
        public string MachineName { get; set; }

        [JsonProperty("severity")]
        public EventSeverity Severity { get; set; }
        
        [JsonProperty("category")]
        public string Category { get; set; }

        [JsonProperty("summary")]
        public string Summary { get; set; }

        [JsonProperty("details")]
        public string Details { get; set; }
    }
}
