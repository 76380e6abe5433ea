/*
 * Holds the event severity levels, the message name strings each message class hands to its base,
 * and the contract version number.
 */
namespace sydavia.historian.contract
{
    public enum EventSeverity
    {
        None = 0,
        Debug,
        Info,
        Warning,
        Error,
        Critical
    }

    public static class MessageNames
    {
        /// <summary>
        /// Each response name is its request name followed by this suffix.
        /// </summary>
        public const string ResponseSuffix = "response";

        public const string AddEvent = "addevent";
        public const string AddEventResponse = "addeventresponse";
        public const string GetEvents = "getevents";
        public const string GetEventsResponse = "geteventsresponse";
        public const string RemoveEvents = "removeevents";
        public const string RemoveEventsResponse = "removeeventsresponse";
    }

    internal static class Versions
    {
        public const int Ver1 = 1;
    }
}
