/*
 * Pairs a display name with a factory delegate, so a page's UserControl can be built on demand
 * instead of up front.
 */
using System;
using System.Windows.Controls;

namespace sydavia.common.ui.Model
{
    public class SimpleNavigationLocation
    {
        public Func<UserControl> ControlConstructor { get; }
        public string LocalizedName { get; }

        public SimpleNavigationLocation(string localizedName, Func<UserControl> controlConstructor)
        {
            LocalizedName = localizedName;
            ControlConstructor = controlConstructor;
        }
    }
}
