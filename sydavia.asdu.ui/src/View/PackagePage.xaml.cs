/*
 * Code-behind for the package page: the components of the package being installed and its status
 * banner. Its view model comes from the Locator in the markup.
 */
namespace sydavia.asdu.ui.View
{
    public partial class PackagePage
    {
        public PackagePage()
        {
            InitializeComponent();
        }
    }
}
