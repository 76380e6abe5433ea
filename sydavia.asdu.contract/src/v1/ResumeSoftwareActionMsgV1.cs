/*
 * Resumes an action by its ActionId. Version is qualified with contract. because using System sits
 * inside this namespace.
 */
namespace sydavia.asdu.contract.v1
{
	using MessageHubCommon;
	using Newtonsoft.Json;
	using System;

	public class ResumeSoftwareActionMsgV1 : HubMessageBase
	{
		public ResumeSoftwareActionMsgV1()
			: base(contract.Version.Ver1, MessageNames.ResumeSoftwareAction)
		{ }

		[JsonProperty("actionid")]
		public Guid ActionId { get; set; }
	}
}
