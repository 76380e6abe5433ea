/*
 * An agent that answers messages by name through its Messages table; a message with no entry
 * goes to ReceivedMessage.
 */
using System;
using System.Collections.Generic;
using MessageHubAgent.Interfaces;
using MessageHubAgent.Messaging;
using MessageHubCommon;

namespace MessageHubAgent
{
	public abstract class MessageAgentBase : AgentBase
	{
		protected MessageAgentBase(IMessageClientFactory clientFactory, IAgentConfiguration configuration, ILogger logger)
			: base(clientFactory, configuration, logger)
		{
		}

		protected abstract Dictionary<string, Func<MessageParams, HubMessageBase>> Messages { get; }

		protected virtual void ReceivedMessage(MessageParams msg)
		{
		}

		protected override HubMessageBase ProcessMessage(MessageParams messageParams)
		{
			var name = messageParams.MsgBase?.Message;
			var messages = Messages;
			if (name != null && messages != null && messages.TryGetValue(name, out var handler))
			{
				return handler(messageParams);
			}

			ReceivedMessage(messageParams);
			return null;
		}
	}
}
