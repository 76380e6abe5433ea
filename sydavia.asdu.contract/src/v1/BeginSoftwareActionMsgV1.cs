/*
 * Request to start a software task on one component version. It inherits the component id and
 * version from ComponentVersionMessage, and NextSoftwareState is nullable, so it may be null.
 */
using sydavia.asdu.common.Enums;
using Newtonsoft.Json;
using System;

namespace sydavia.asdu.contract.v1
{
    public class BeginSoftwareActionMsgV1 : ComponentVersionMessage
    {
        public BeginSoftwareActionMsgV1() : base(Version.Ver1, MessageNames.BeginSoftwareAction)
        {
        }

        [JsonProperty("action")]
        public SoftwareTaskTypes ActionType { get; set; }

        [JsonProperty("nextSoftwareState")]
        public SoftwareStates? NextSoftwareState { get; set; }
    }
}
