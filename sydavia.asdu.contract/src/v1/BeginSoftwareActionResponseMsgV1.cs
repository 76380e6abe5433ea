/*
 * Reply to a begin-action request, carrying the component id and version plus the ActionId Guid
 * that later cancel and resume messages refer to.
 */
using MessageHubCommon;
using Newtonsoft.Json;
using System;

namespace sydavia.asdu.contract.v1
{
    /// <summary>
    /// Sent under the response name, which the tray app waits for.
    /// </summary>
    public class BeginSoftwareActionResponseMsgV1 : HubMessageResponseBase
    {
        public BeginSoftwareActionResponseMsgV1()
            : base(Version.Ver1, MessageNames.BeginSoftwareActionResponse)
        { }

        [JsonProperty("componentid")]
        public Guid ComponentId { get; set; }
        [JsonProperty("componentversion")]
        public string ComponentVersion { get; set; }

        [JsonProperty("actionid")]
        public Guid ActionId { get; set; }

        /// <summary>
        /// Built like ComponentVersionMessage.Id, but the JSON keys here are lowercase componentid
        /// and componentversion rather than camel case.
        /// </summary>
        [JsonIgnore]
        public string Id => $"{ComponentId}_{ComponentVersion}";
    }
}
