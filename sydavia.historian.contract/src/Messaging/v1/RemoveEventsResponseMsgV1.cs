/*
 * Reply to a remove-events request; it adds no fields to its hub response base.
 */
using MessageHubCommon;

namespace sydavia.historian.contract.Messaging.v1
{
    public class RemoveEventsResponseMsgV1 : HubMessageResponseBase
    {
        public RemoveEventsResponseMsgV1() : base(Versions.Ver1, MessageNames.RemoveEventsResponse)
        {
        }
    }
}
