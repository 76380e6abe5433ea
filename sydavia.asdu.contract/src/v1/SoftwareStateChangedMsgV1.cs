/*
 * Announces a component version's new SoftwareStates value. Plain Version resolves to
 * contract.Version here because System is not imported.
 */
namespace sydavia.asdu.contract.v1
{
	using sydavia.asdu.common.Enums;
	using MessageHubCommon;
	using Newtonsoft.Json;

	public class SoftwareStateChangedMsgV1 : ComponentVersionMessage
	{ 
		public SoftwareStateChangedMsgV1()
			: base(Version.Ver1, MessageNames.SoftwareStateChanged)
		{ }

		[JsonProperty("state")]
        public SoftwareStates State { get; set; }
	}
}
