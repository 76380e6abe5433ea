/*
 * Carries a received message, its action id and an untyped context to handlers of the hub agent's
 * MessageReceived event.
 */
using System;

namespace sydavia.scheduler.common
{

    public class ReceivedMsgEventArgs : EventArgs
    {

        public string Message { get; }
        public string ActionId { get; }
        public object Context { get; }

        /// <summary>
        /// Stores arguments as given, nulls included; get-only properties fix them afterward.
        /// </summary>
        public ReceivedMsgEventArgs(string message, string actionId, object context)
        {
            Message = message;
            ActionId = actionId;
            Context = context;
        }

    }

}
