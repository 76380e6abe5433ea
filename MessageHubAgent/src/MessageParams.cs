/*
 * One received message: its header, the raw message and the sender's context. It round-trips
 * through JSON, so jobs can carry it and reply later.
 */
using System;
using MessageHubAgent.Messaging;
using MessageHubCommon;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MessageHubAgent
{
	public class MessageParams
	{
		[JsonConstructor]
		public MessageParams()
		{
		}

		public MessageParams(MessageReceivedEventArgs args)
		{
			Header = args.Header;
			Message = args.Message;
			Context = args.Context;
		}

		public MessageHeader Header { get; set; }

		public JObject Message { get; set; }

		public JObject Context { get; set; }

		[JsonIgnore]
		public HubMessageBase MsgBase => GetMessage<HubMessageBase>();

		/// <summary>
		/// Returns null when the message cannot be read as T.
		/// </summary>
		public T GetMessage<T>() where T : HubMessageBase
		{
			try
			{
				return Message?.ToObject<T>();
			}
			catch (Exception)
			{
				return null;
			}
		}

		public override string ToString()
		{
			return JsonConvert.SerializeObject(this);
		}
	}
}
