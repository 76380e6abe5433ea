/*
 * Answers the full-list request under that name plus "response", returning SoftwareComponent
 * records. It derives from HubMessageResponseBase, not HubMessageBase.
 */
namespace sydavia.asdu.contract.v1
{
	using MessageHubCommon;
	using Newtonsoft.Json;
	using System.Collections.Generic;

	public class GetFullComponentsListResponseMsgV1 : HubMessageResponseBase
	{ 
		public GetFullComponentsListResponseMsgV1()
			: base(Version.Ver1, MessageNames.GetFullComponentListResponse)
		{ }

		[JsonProperty("components")]
		public List<SoftwareComponent> Components { get; set; }
	}
}
