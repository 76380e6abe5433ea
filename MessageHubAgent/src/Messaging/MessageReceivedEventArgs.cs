/*
 * Carries one incoming hub message as a header plus raw JSON message and context objects. OptIn
 * serialization means only the three JsonProperty members are written or read.
 */
using System;
using MessageHubCommon;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MessageHubAgent.Messaging
{
	[JsonObject(MemberSerialization.OptIn)]
	public class MessageReceivedEventArgs : EventArgs
	{
		/// <summary>
		/// This constructor lets an instance be created empty and filled through the setters
		/// afterwards.
		/// </summary>
		public MessageReceivedEventArgs()
		{
		}

		public MessageReceivedEventArgs(MessageHeader header, JObject message, JObject context)
		{
			Header = header;
			Message = message;
			Context = context;
		}

		[JsonProperty]
		public MessageHeader Header { get; set; }

		[JsonProperty]
		public JObject Message { get; set; }

		[JsonProperty]
		public JObject Context { get; set; }
	}
}
