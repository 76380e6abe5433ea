/*
 * Code-behind for the settings page (update check, download, unattended install and product line
 * settings written to config.ini). Its view model comes from the Locator in the markup.
 */
namespace sydavia.asdu.ui.View.Configuration
{
    public partial class SettingsPageView
    {
        public SettingsPageView()
        {
            InitializeComponent();
        }
    }
}
