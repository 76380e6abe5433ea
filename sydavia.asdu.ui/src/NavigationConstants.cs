/*
 * Holds the string keys that pages are registered and requested under. NavigationRegistration adds
 * the software, configuration and package pages using these keys, so a page must be requested with
 * the same key it was added with.
 */
using System.Diagnostics.CodeAnalysis;

namespace sydavia.asdu.ui
{
    public static class NavigationConstants
    {

        [SuppressMessage("Sonarqube", "S2386:MutableFields should not be \"public static\"", Justification = "Common UI shared mutable reference")] 
        public static readonly string Software = "SoftwarePage";
        [SuppressMessage("Sonarqube", "S2386:MutableFields should not be \"public static\"", Justification = "Common UI shared mutable reference")] 
        public static readonly string Configuration = "ConfigurationPage";
        [SuppressMessage("Sonarqube", "S2386:MutableFields should not be \"public static\"", Justification = "Common UI shared mutable reference")]
        public static string ViewEvents = "EventViewer";
        [SuppressMessage("Sonarqube", "S2386:MutableFields should not be \"public static\"", Justification = "Common UI shared mutable reference")] 
        public static string Package = "PackagePage";
    }
}
