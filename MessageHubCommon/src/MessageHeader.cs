/*
 * Travels beside each message: who sent it, the request it belongs to and, on a reply, the
 * connection it goes back to (TargetId; null means every other client).
 */
using System;

namespace MessageHubCommon
{
	public class MessageHeader
	{
		public string SenderId { get; set; }

		public Guid RequestId { get; set; } = Guid.NewGuid();

		public string TargetId { get; set; }

		public MessageHeader CreateResponseHeader()
		{
			return new MessageHeader { RequestId = RequestId, TargetId = SenderId };
		}
	}
}
