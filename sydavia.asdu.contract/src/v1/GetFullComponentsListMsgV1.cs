/*
 * Carries no fields; its name alone asks for the full component list.
 */
namespace sydavia.asdu.contract.v1
{
	using MessageHubCommon;

	public class GetFullComponentsListMsgV1 : HubMessageBase
	{
	public GetFullComponentsListMsgV1() 
		: base(Version.Ver1, MessageNames.GetFullComponentList)
	{ }
	}
}
