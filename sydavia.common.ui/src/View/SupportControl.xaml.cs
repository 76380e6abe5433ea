/*
 * Code-behind for the Help tab: the support site, e-mail and phone. Its view model comes from the Locator in the markup.
 */
using System.Windows.Controls;

namespace sydavia.common.ui.View
{
    public partial class SupportControl : UserControl
    {
        public SupportControl()
        {
            InitializeComponent();
        }
    }
}
