/*
 * Supplies a fixed set of sample historian events for design-time previews, in place of a live
 * historian subscriber. Start is the only member with an effect: it builds the sample list with
 * GenerateEvents and hands the whole batch to OnEventsReceived handlers. Every other member either
 * does nothing or returns a constant, so the agent reports itself connected, never pages, and
 * never fetches or stores events. The three product ids are static and shared by all instances, so
 * each product's events carry the same ComponentId for the life of the process.
 */
using System;
using System.Collections.Generic;
using sydavia.historian.contract;
using sydavia.historian.contract.Messaging.v1;
using sydavia.historianclient;
using Newtonsoft.Json.Linq;

namespace sydavia.asdu.ui.Design
{
    public class DesignHistorianClientAgent : IHistorianSubscriber
    {
        /// <summary>
        /// Always reports connected, so views bound to connection state show the connected look
        /// without any real link.
        /// </summary>
        public bool IsConnected => true;

        /// <summary>
        /// Created once per process with NewGuid, so the value differs between runs but stays the
        /// same across calls to GenerateEvents; this is what lets all of a product's sample events
        /// share one id.
        /// </summary>
        private static readonly Guid Dx10Id = Guid.NewGuid();
        private static readonly Guid DexWriteId = Guid.NewGuid();
        private static readonly Guid DexClaimId = Guid.NewGuid();

        /// <summary>
        /// Handlers must be attached to OnEventsReceived before this call, because the events are
        /// raised only here and nothing raises them again later.
        /// </summary>
        public void Start()
        {
            // The null-conditional call means nothing happens when no handler is attached, and
            // handlers receive a null sender, so they must not depend on it.
            OnEventsReceived?.Invoke(null, new HistorianEventArgs(GenerateEvents()));
        }

        public void Stop()
        {
            // Intentionally left empty
        }

        /// <summary>
        /// Ignores every filter and raises nothing, so the list delivered by Start stays as it is
        /// whatever is requested.
        /// </summary>
        public void RequestEvents(string component, string version, string category, EventSeverity severity, DateTime? startDate, DateTime? endDate)
        {
            // Intentionally left empty
        }

        /// <summary>
        /// Raised only by Start, with the full sample list as its payload.
        /// </summary>
        public event EventHandler<HistorianEventArgs> OnEventsReceived;

        /// <summary>
        /// Events passed in are discarded and never show up in the list that GenerateEvents
        /// returns.
        /// </summary>
        public void AddEvent(Guid componentId, string softwareName, string machineName, string version, DateTime date, string category, EventSeverity severity, string title, string description)
        {
            // Intentionally left empty
        }

        /// <summary>
        /// Builds ten sample events over three products, covering each severity from Info
        /// to Critical so every severity style can be previewed.
        /// </summary>
        public IEnumerable<HistorianEventV1> GenerateEvents()
        {
            // Each product has its own base time, one year after the previous product's, so the
            // three groups sort apart by date; each event then adds a small offset in seconds to
            // its product's base.
            var dx10BaseTime = new DateTime(2011, 10, 23, 16, 37, 14);
            var dexWriteBaseTime = new DateTime(2012, 10, 23, 16, 37, 14);
            var dexClaimBaseTime = new DateTime(2013, 10, 23, 16, 37, 14);

            // A new list is built on each call, so a caller may change the result without
            // affecting later calls.
            var result = new List<HistorianEventV1>
            {
                new HistorianEventV1
                {
                    // Keys run from 1 to 10 in list order, and offsets grow along the list; for
                    // example, key 4 is the Dx10 base time plus 5 seconds, which puts it two
                    // seconds after key 3 at plus 3.
                    EventKey                = 1,
                    ComponentId             = Dx10Id,
                    SoftwareSource          = "SYDAVIA 10",
                    Version                 = "10.1.1",
                    Date                    = dx10BaseTime,
                    Severity                = EventSeverity.Info,
                    Category                = "Install",
                    Summary                 = "Install Strt",
                    Details                 = "SYDAVIA installation started",
                },
                new HistorianEventV1
                {
                    EventKey                = 2,
                    ComponentId             = Dx10Id,
                    SoftwareSource          = "SYDAVIA 10",
                    Version                 = "10.1.1",
                    Severity                = EventSeverity.Warning,
                    Category                = "Install",
                    Summary                 = "Not signed",
                    Details                 = "Platinum driver is not signed",
                },
                new HistorianEventV1
                {
                    EventKey                = 3,
                    ComponentId             = Dx10Id,
                    SoftwareSource          = "SYDAVIA 10",
                    Version                 = "10.1.1",
                    Date                    = dx10BaseTime + new TimeSpan(0, 0, 3),
                    Severity                = EventSeverity.Error,
                    Category                = "Install",
                    Summary                 = "Err Platinum",
                    Details                 = "Cannot install platinum driver",
                },
                new HistorianEventV1
                {
                    EventKey                = 4,
                    ComponentId             = Dx10Id,
                    SoftwareSource          = "SYDAVIA 10",
                    Version                 = "10.2.1",
                    Date                    = dx10BaseTime + new TimeSpan(0, 0, 5),
                    Severity                = EventSeverity.Critical,
                    Category                = "Install",
                    Summary                 = "Out of Mem",
                    Details                 = "Out of hard drive space",
                },
                new HistorianEventV1
                {
                    EventKey                = 5,
                    ComponentId             = Dx10Id,
                    SoftwareSource          = "SYDAVIA 10",
                    Version                 = "10.2.1",
                    Date                    = dx10BaseTime + new TimeSpan(0, 0, 7),
                    Severity                = EventSeverity.Info,
                    Category                = "Install",
                    Summary                 = "Done install",
                    Details                 = "SYDAVIA installation completed",
                },
                new HistorianEventV1
                {
                    EventKey                = 6,
                    ComponentId             = DexWriteId,
                    SoftwareSource          = "DEXwrite",
                    Version                 = "9.1",
                    Date                    = dexWriteBaseTime + new TimeSpan(0, 0, 11),
                    Severity                = EventSeverity.Info,
                    Category                = "Install",
                    Summary                 = "Start Install",
                    Details                 = "Installation of DEXwrite started",
                },
                new HistorianEventV1
                {
                    EventKey                = 7,
                    ComponentId             = DexWriteId,
                    SoftwareSource          = "DEXwrite",
                    Version                 = "9.1",
                    Date                    = dexWriteBaseTime + new TimeSpan(0, 0, 13),
                    Severity                = EventSeverity.Info,
                    Category                = "Install",
                    Summary                 = "Abs Layer",
                    Details                 = "Installing datalayer abstraction library",
                },
                new HistorianEventV1
                {
                    EventKey                = 8,
                    ComponentId             = DexWriteId,
                    SoftwareSource          = "DEXwrite",
                    Version                 = "9.1",
                    Date                    = dexWriteBaseTime + new TimeSpan(0, 0, 17),
                    Severity                = EventSeverity.Info,
                    Category                = "Install",
                    Summary                 = "Install Done!",
                    Details                 = "SYDAVIA installation completed",
                },
                new HistorianEventV1
                {
                    EventKey                = 9,
                    ComponentId             = DexClaimId,
                    SoftwareSource          = "DEXclaim",
                    Version                 = "9.3",
                    Date                    = dexClaimBaseTime + new TimeSpan(0, 0, 19),
                    Severity                = EventSeverity.Info,
                    Category                = "Install",
                    Summary                 = "Install Strt",
                    Details                 = "DEXclaim installation started",
                },
                new HistorianEventV1
                {
                    EventKey                = 10,
                    ComponentId             = DexClaimId,
                    SoftwareSource          = "DEXclaim",
                    Version                 = "9.3",
                    Date                    = dexClaimBaseTime + new TimeSpan(0, 0, 23),
                    Severity                = EventSeverity.Warning,
                    Category                = "Install",
                    Summary                 = "Install Done",
                    Details                 = "DEXclaim installation completed",
                },
            };

            // The result is returned as a List behind the IEnumerable type, already in key order.
            return result;
        }

        /// <summary>
        /// Does nothing, which matches IsNextPageAvailable always returning false.
        /// </summary>
        public void GetNextPage()
        {
            // Intentionally left empty
        }

        /// <summary>
        /// Always false, so any view that offers further pages never shows the option.
        /// </summary>
        public bool IsNextPageAvailable()
        {
            return false;
        }

        /// <summary>
        /// Fixed at 20. Nothing in this class reads it, because no paging takes place.
        /// </summary>
        public uint NextPageSize { get; } = 20;
    }
}
