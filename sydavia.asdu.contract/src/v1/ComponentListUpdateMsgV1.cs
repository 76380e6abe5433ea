/*
 * Pushes a list of SoftwareComponent records under componentlistupdated, a name that has no
 * response twin.
 */
namespace sydavia.asdu.contract.v1
{
	using MessageHubCommon;
	using Newtonsoft.Json;
	using System.Collections.Generic;

	public class ComponentListUpdateMsgV1 : HubMessageBase
	{ 
		public ComponentListUpdateMsgV1()
			: base(Version.Ver1, MessageNames.ComponentListUpdated)
		{ }

		[JsonProperty("components")]
		public List<SoftwareComponent> Components { get; set; }
	}
}
