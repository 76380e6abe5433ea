/*
 * Creates one shared navigation service for the frame named ContentFrame and registers the
 * software, configuration and package pages on it before handing it out.
 */
using sydavia.asdu.ui.View;
using sydavia.common.ui.Model;
using sydavia.common.ui.ViewModel;

namespace sydavia.asdu.ui
{
    public static class NavigationRegistration
    {
        private static readonly INavigationService GlobalNavigation;

        static NavigationRegistration()
        {
            GlobalNavigation = new NavigationService("ContentFrame");
        }

        /// <summary>
        /// Each call repeats the AddPage calls on the same shared instance. If the service does not
        /// implement IMutableNavigationService, the casts yield null and it is returned with no
        /// pages added.
        /// </summary>
        public static INavigationService ReleaseNavigation()
        {
            (GlobalNavigation as IMutableNavigationService)?.AddPage<SoftwarePage>(NavigationConstants.Software, null, "");
            (GlobalNavigation as IMutableNavigationService)?.AddPage<ConfigurationPage>(NavigationConstants.Configuration, null, "");
            (GlobalNavigation as IMutableNavigationService)?.AddPage<PackagePage>(NavigationConstants.Package, null, "");

            return GlobalNavigation;
        }
    }
}
