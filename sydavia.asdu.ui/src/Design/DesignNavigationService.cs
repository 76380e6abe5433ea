/*
 * Implements INavigationService with no behaviour: navigation and refresh calls return at once,
 * and the page key, parameter and navigable locations are get-only properties that are never
 * assigned, so they stay null.
 */
using System.Collections.Generic;
using sydavia.common.ui.Model;

namespace sydavia.asdu.ui.Design
{
    public class DesignNavigationService : INavigationService
    {
        public void GoBack()
        {
        }

        public void NavigateTo(string pageKey)
        {
        }

        public void NavigateTo(string pageKey, object parameter)
        {
        }

        public string CurrentPageKey { get; }
        public object Parameter { get; }

        public IEnumerable<NavigationLocation> NavigableLocations { get; }
        public void Refresh()
        {
        }
    }
}
