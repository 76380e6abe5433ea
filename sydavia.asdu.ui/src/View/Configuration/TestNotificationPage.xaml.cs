/*
 * Code-behind for the toast test page, shown in debug mode only. Its view model comes from the
 * Locator in the markup.
 */
namespace sydavia.asdu.ui.View.Configuration
{
    public partial class TestNotificationPage
    {
        public TestNotificationPage()
        {
            InitializeComponent();
        }
    }
}
