/*
 * Paging fields: page number and size, unsigned so never negative, and an optional key offset that
 * may be left null.
 */
using Newtonsoft.Json;

namespace sydavia.historian.contract.Messaging.v1
{
    public class PageableV1
    {
        [JsonProperty("page")]
        public uint Page { get; set; }
        
        [JsonProperty("pagesize")]
        public uint PageSize { get; set; }

        [JsonProperty("keyOffset")]
        public int? KeyOffset { get; set; }
    }
}
