/*
 * Code-behind for the third-party notices tab: each notice opens its licence file. Its view model comes from the Locator in the markup.
 */
using System.Windows.Controls;

namespace sydavia.common.ui.View
{
    public partial class NoticesControl : UserControl
    {
        public NoticesControl()
        {
            InitializeComponent();
        }
    }
}
