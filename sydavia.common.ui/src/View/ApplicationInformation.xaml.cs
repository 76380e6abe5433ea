/*
 * Code-behind for the About tab: application name, version, culture and the support contacts. Its view model comes from the Locator in the markup.
 */
using System.Windows.Controls;

namespace sydavia.common.ui.View
{
    public partial class ApplicationInformation : UserControl
    {
        public ApplicationInformation()
        {
            InitializeComponent();
        }
    }
}
