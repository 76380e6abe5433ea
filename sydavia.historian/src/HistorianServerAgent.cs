using sydavia.historian.contract.Messaging.v1;
using sydavia.historian.model;
using MessageHubAgent;
using MessageHubAgent.Interfaces;
using MessageHubAgent.Messaging;
using MessageHubCommon;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Model = sydavia.historian.contract;

namespace sydavia.historian
{
  public class HistorianServerAgent : MessageAgentBase
  {
    public HistorianServerAgent(IMessageClientFactory clientFactory, string name)
      : base(clientFactory, new AgentConfiguration(name), new Logger(typeof(HistorianServerAgent)))
    {
      MessageClient.Name = name;

      // Connects as soon as the agent is built, so handlers may run before the caller does
      // anything else.
      ConnectAsync();
    }

    #region Message Agent

    /// <summary>
    /// Maps incoming message names to their handlers.
    /// </summary>
    protected override Dictionary<string, Func<MessageParams, HubMessageBase>> Messages => new Dictionary<string, Func<MessageParams, HubMessageBase>>
    {
      { "getevents", GetEvents },
      { "addevent", AddEvent },
      { "removeevents", RemoveEvents }
    };

    #region Get Events

    /// <summary>
    /// Request events
    /// </summary>
    /// <param name="msg"></param>
    /// <returns></returns>
    private HubMessageBase GetEvents(MessageParams msg)
    {
      // A message that cannot be read as this request type gets no reply.
      GetEventsMsgV1 request = msg.GetMessage<GetEventsMsgV1>();

      if (request == null)
        return null;

      using (var db = new HistorianContext())
      {
        IQueryable<HistorianEvent> events = db.Events;

        events = AddComponentFilter(events, request.Filter);
        events = AddVersionFilter(events, request.Filter);
        events = AddCategoryFilter(events, request.Filter);
        events = AddSeverityFilter(events, request.Filter);
        events = AddStartDateFilter(events, request.Filter);
        events = AddEndDateFilter(events, request.Filter);

        // Newest first by key is what the key-offset paging relies on to walk backwards through the
        // records (events published together can be stored out of date order).
        events = events.OrderByDescending(e => e.EventKey);

        return GetEvents(events, request.Filter);
      }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static IQueryable<HistorianEvent> AddComponentFilter(IQueryable<HistorianEvent> events, EventsFilterV1 filter)
    {
      // Component, version and category match as substrings, not exact values; blank or
      // whitespace-only text applies no filter.
      if (!string.IsNullOrWhiteSpace(filter.Component))
        events = events.Where(e => e.SoftwareSource.Contains(filter.Component));

      return events;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private IQueryable<HistorianEvent> AddVersionFilter(IQueryable<HistorianEvent> events, EventsFilterV1 filter)
    {
      if (!string.IsNullOrWhiteSpace(filter.Version))
        events = events.Where(e => e.Version.Contains(filter.Version));

      return events;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private IQueryable<HistorianEvent> AddCategoryFilter(IQueryable<HistorianEvent> events, EventsFilterV1 filter)
    {
      if (!string.IsNullOrWhiteSpace(filter.Category))
        events = events.Where(e => e.Category.Contains(filter.Category));

      return events;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private IQueryable<HistorianEvent> AddSeverityFilter(IQueryable<HistorianEvent> events, EventsFilterV1 filter)
    {
      // Debug acts as "no severity filter", so a request cannot ask for Debug events alone.
      if (filter.Severity != Model.EventSeverity.Debug)
        events = events.Where(e => e.Severity == filter.Severity);

      return events;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private IQueryable<HistorianEvent> AddStartDateFilter(IQueryable<HistorianEvent> events, EventsFilterV1 filter)
    {
      if (!filter.StartDate.HasValue)
        return events;

      var day = filter.StartDate.Value;

      // Truncates to midnight so the start day is included in full, e.g. 14:30 on a day becomes
      // 00:00 that day.
      var startDay = new DateTime(day.Year, day.Month, day.Day);

      return events.Where(e => e.Date >= startDay);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private IQueryable<HistorianEvent> AddEndDateFilter(IQueryable<HistorianEvent> events, EventsFilterV1 filter)
    {
      if (!filter.EndDate.HasValue)
        return events;

      // The end bound is exclusive at the next midnight, so every event on the end day is included
      // whatever its time.
      var dayAfterEnd = filter.EndDate.Value.Date.AddDays(1);

      return events.Where(e => e.Date < dayAfterEnd);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private GetEventsResponseMsgV1 GetEvents(IEnumerable<HistorianEvent> events, EventsFilterV1 filter)
    {
      // Page to resultset, skip all entries greater than the offset and return the correct amount of pages
      int keyOffset = filter.KeyOffset ?? int.MaxValue;
      // SkipWhile runs in memory over the newest-first sequence, dropping rows until the first key
      // below the offset; with no offset, int.MaxValue skips nothing. A page size of zero or less
      // returns every matching row.
      if (filter.PageSize > 0)
        events = events.SkipWhile(i => i.EventKey >= keyOffset)
                       .Take((int)filter.PageSize);

      var resultset = events.Select(BuildHistorianEventV1)
                            .ToList();

      // More data is reported only when the page came back full, e.g. page size 50 and 50 rows; a
      // short page ends paging. The next filter starts below the last key returned.
      var moreData = keyOffset > 0 && resultset.Count == filter.PageSize;

      return new GetEventsResponseMsgV1
      {
        PageInfo = new PageableV1
        {
          Page = filter.Page,
          PageSize = filter.PageSize
        },
        Events = resultset,
        NextPage = moreData ? new NextPageFilterV1(filter, resultset.LastOrDefault()?.EventKey ?? -1) : default
      };
    }

    private HistorianEventV1 BuildHistorianEventV1(HistorianEvent e)
    {
      return new HistorianEventV1
      {
        EventKey = e.EventKey,
        Date = e.Date,
        ComponentId = e.Id,
        Version = e.Version,
        SoftwareSource = e.SoftwareSource,
        MachineName = e.MachineName,
        Severity = e.Severity,
        Category = e.Category,
        Summary = e.Summary,
        Details = e.Details
      };
    }

    #endregion

    #region Add Event

    /// <summary>
    /// Save the event to the database
    /// </summary>
    /// <param name="msg"></param>
    /// <returns></returns>
    private HubMessageBase AddEvent(MessageParams msg)
    {
      AddEventMsgV1 request = msg.GetMessage<AddEventMsgV1>();

      if (request == null)
        return null;

      using (var db = new HistorianContext())
      {
        var model = new HistorianEvent
        {
          Id = request.ComponentId,
          Version = request.Version,
          SoftwareSource = request.SoftwareSource,
          Date = request.Date,
          MachineName = request.MachineName,
          Severity = request.Severity,
          Category = request.Category,
          Summary = request.Summary,
          Details = request.Details
        };

        db.Events.Add(model);

        // A reply goes out only when exactly one row was written; on any other count the request
        // gets no reply.
        if (db.SaveChanges() == 1)
        {
          var response = new AddEventResponseMsgV1
          {
            Succeeded = true,
            Event = BuildHistorianEventV1(model)
          };

          SendMessage(response);
        }
      }

      // Returns null because the reply, if any, was already sent above.
      return null;
    }

    #endregion

    #region Remove Event(s)

    /// <summary>
    /// Remove events
    /// </summary>
    /// <param name="msg"></param>
    /// <returns></returns>
    private HubMessageBase RemoveEvents(MessageParams msg)
    {
      RemoveEventsMsgV1 request = msg.GetMessage<RemoveEventsMsgV1>();

      if (request == null)
        return null;

      using (var db = new HistorianContext())
      {
        // Removes every event matching both the component id and the version; a null version
        // matches no rows here.
        db.Events.RemoveRange(db.Events.Where(e => e.Id == request.ComponentId && e.Version == request.Version));

        db.SaveChanges();

        return new RemoveEventsResponseMsgV1();
      }
    }

    #endregion

    #endregion

    #region Properties

    public override string Name => MessageClient.Name;

    #endregion
  }
}
