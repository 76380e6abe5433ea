/*
 * Cancels an action by ActionId. It writes contract.Version because the using System inside this
 * namespace would otherwise bind Version to System.Version.
 */
namespace sydavia.asdu.contract.v1
{
	using MessageHubCommon;
	using Newtonsoft.Json;
	using System;

	public class CancelSoftwareActionMsgV1 : HubMessageBase
	{
		public CancelSoftwareActionMsgV1()
			: base(contract.Version.Ver1, MessageNames.CancelSoftwareAction)
		{
		}

		[JsonProperty("actionid")]
		public Guid ActionId { get; set; }        
	}
}
