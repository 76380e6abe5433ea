/*
 * Search criteria for fetching events, adding component, version, severity, category and date
 * range to the page fields it inherits from PageableV1.
 */
using System;
using Newtonsoft.Json;

namespace sydavia.historian.contract.Messaging.v1
{
    public class EventsFilterV1 : PageableV1
    {
        [JsonProperty("component")]
        public string Component { get; set; }
        
        [JsonProperty("version")]
        public string Version { get; set; }
        
        /// <summary>
        /// Nullable, so an absent severity is distinct from EventSeverity.None.
        /// </summary>
        [JsonProperty("severity")]
        public EventSeverity? Severity { get; set; }
        
        [JsonProperty("category")]
        public string Category { get; set; }
        
        [JsonProperty("startdate")]
        public DateTime? StartDate { get; set; }

        [JsonProperty("enddate")]
        public DateTime? EndDate { get; set; }
    }
}
