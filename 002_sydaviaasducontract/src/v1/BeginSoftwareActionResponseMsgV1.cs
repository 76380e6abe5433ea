using MessageHubCommon;
using Newtonsoft.Json;
using System;

namespace sydavia.asdu.contract.v1
{
    /// <summary>
    /// This passes BeginSoftwareAction, not BeginSoftwareActionResponse, as its name, so it is sent
    /// under the request's message name.
    /// </summary>
    public class BeginSoftwareActionResponseMsgV1 : HubMessageResponseBase
    {
        public BeginSoftwareActionResponseMsgV1()
            : base(Version.Ver1, MessageNames.BeginSoftwareAction)
        { }

        [JsonProperty("componentid")]
        public Guid ComponentId { get; set; }
        [JsonProperty("componentversion")]
        public string ComponentVersion { get; set; }

        /// <summary>
        /// Identifier later used by cancel, resume, progress and error messages for this action.
        /// </summary>
        [JsonProperty("actionid")]
        public Guid ActionId { get; set; }

        /// <summary>
        /// Same component-version key format as ComponentVersionMessage.Id.
        /// </summary>
        [JsonIgnore]
        public string Id => $"{ComponentId}_{ComponentVersion}";
    }
}
