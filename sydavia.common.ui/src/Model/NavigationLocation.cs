/*
 * Describes one navigation target without allowing changes: a key, the page URI, a localized
 * display name and an icon string that defaults to empty.
 */
using System;

namespace sydavia.common.ui.Model
{
    /// <summary>
    /// This class provides a central location for specifying every NavigationLocation.
    /// </summary>
    public class NavigationLocation
    {
        public NavigationLocation(string key, Uri uri, string localizedName, string icon = "")
        {
            LocalizedName = localizedName;
            SourceUri = uri;
            SourceKey = key;
            Icon = icon;
        }

        public string SourceKey { get; }

        public Uri SourceUri { get; }

        public string LocalizedName { get; }

        public string Icon { get; }
    }
}
