/*
 * Carries historian events to OnEventsReceived handlers; the single-event constructor wraps its
 * event in a one-item list, so handlers always get a sequence.
 */
using System;
using System.Collections.Generic;
using sydavia.historian.contract.Messaging.v1;

namespace sydavia.historianclient
{
    public class HistorianEventArgs : EventArgs
    {
        public IEnumerable<HistorianEventV1> Events { get; }

        /// <summary>
        /// Keeps the given sequence reference as is, with no copy or null check.
        /// </summary>
        public HistorianEventArgs(IEnumerable<HistorianEventV1> events) => Events = events;

        public HistorianEventArgs(HistorianEventV1 e) => Events = new List<HistorianEventV1> {e};
    }
}
