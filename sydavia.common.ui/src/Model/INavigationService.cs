/*
 * Extends MVVM Light navigation with the current parameter, the reachable locations and a refresh
 * call.
 */
using System.Collections.Generic;
using GalaSoft.MvvmLight.Views;

namespace sydavia.common.ui.Model
{
    public interface INavigationService : GalaSoft.MvvmLight.Views.INavigationService
    {
        object Parameter { get; }
        IEnumerable<NavigationLocation> NavigableLocations { get; }
        void Refresh();
    }
}
