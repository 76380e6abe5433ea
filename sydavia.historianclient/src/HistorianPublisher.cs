/*
 * Sends add-event messages to the historian over the message hub as a send-only agent. AddEvent
 * packs its arguments into an AddEventMsgV1 and hands it to TrySendMessage. If the send throws,
 * TrySendMessage logs the message and the error instead of passing the exception to the caller.
 * Start starts the message client, and Stop disposes the agent, logging rather than rethrowing any
 * failure.
 */
using System;
using sydavia.historian.contract;
using sydavia.historian.contract.Messaging.v1;
using MessageHubAgent;
using MessageHubAgent.Interfaces;
using MessageHubAgent.Messaging;
using MessageHubCommon;
using Newtonsoft.Json;

namespace sydavia.historianclient
{
    public class HistorianPublisher : AgentBase, IHistorianPublisher
    {
        public HistorianPublisher(IMessageClientFactory clientFactory, string name) : base(clientFactory,
            new AgentConfiguration(name), new Logger(typeof(HistorianPublisher)))
        {
            // The Name override reads this value back from the client, so the agent and its client
            // report the same name.
            MessageClient.Name = name;
        }

        public override string Name => MessageClient.Name;

        /// <summary>
        /// The title becomes Summary and the description becomes Details in the outgoing message.
        /// </summary>
        public void AddEvent(Guid componentId, string softwareName, string machineName, string version, DateTime date,
            string category, EventSeverity severity, string title, string description)
        {
            TrySendMessage(new AddEventMsgV1
            {
                ComponentId = componentId,
                SoftwareSource = softwareName,
                MachineName = machineName,
                Version = version,
                Date = date,
                Category = category,
                Severity = severity,
                Summary = title,
                Details = description
            });
        }

        private void TrySendMessage(HubMessageBase message)
        {
            try
            {
                SendMessage(message);
            }
            catch (Exception e)
            {
                // The message is serialized with Json.NET so the content of the lost event stays
                // visible in the log.
                Logger.Error($"Unsent Message: {JsonConvert.SerializeObject(message)}\r\nError: {e}");
            }
        }

        public void Start()
        {
            MessageClient.Start();
        }

        public void Stop()
        {
            try
            {
                // Stopping is done by disposing the agent, so a stopped publisher is not meant to
                // be started again.
                Dispose();
            }
            catch (Exception e)
            {
                Logger.Error(e.ToString());
            }
        }

        /// <summary>
        /// Gives no reply to any incoming message, because this agent only sends.
        /// </summary>
        protected override HubMessageBase ProcessMessage(MessageParams messageParams)
        {
            return null;
        }
    }
}
