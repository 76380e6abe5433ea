/*
 * Builds the filter for the following page.
 */
namespace sydavia.historian.contract.Messaging.v1
{
    public class NextPageFilterV1 : EventsFilterV1
    {
        /// <summary>
        /// Copies all criteria and the page size, advances the page by one and sets the key offset:
        /// page 2 of size 50 becomes page 3 of size 50. A null previousPage throws.
        /// </summary>
        public NextPageFilterV1(EventsFilterV1 previousPage, int keyOffset)
        {
            KeyOffset = keyOffset;
            Page = previousPage.Page + 1;
            PageSize = previousPage.PageSize;
            
            Component = previousPage.Component;
            Version = previousPage.Version;
            Category = previousPage.Category;
            Severity = previousPage.Severity;
            StartDate = previousPage.StartDate;
            EndDate = previousPage.EndDate;
        }
    }
}
