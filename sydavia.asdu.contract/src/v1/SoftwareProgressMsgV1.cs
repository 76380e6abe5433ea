/*
 * Reports progress on one component version as a double Percent, keyed by ActionId, the same field
 * the begin-action response carries.
 */
namespace sydavia.asdu.contract.v1
{
	using MessageHubCommon;
	using Newtonsoft.Json;
	using System;

	public class SoftwareProgressMsgV1 : ComponentVersionMessage
	{ 
		public SoftwareProgressMsgV1()
			: base(contract.Version.Ver1, MessageNames.SoftwareProgress)
		{ }

		[JsonProperty("actionid")]
		public Guid ActionId { get; set; }

		[JsonProperty("percent")]
		public double Percent { get; set; }  // downloading 15% of 10.5mb etc.. 
	}
}
