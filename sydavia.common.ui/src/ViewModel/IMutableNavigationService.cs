/*
 * Registers a page type under a key, with an optional display name and icon.
 */
namespace sydavia.common.ui.ViewModel
{
    public interface IMutableNavigationService
    {
        void AddPage<T>(string key, string localizedName = null, string icon = "")
            where T : class;

    }
}
