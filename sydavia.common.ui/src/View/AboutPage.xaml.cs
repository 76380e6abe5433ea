/*
 * Code-behind for the about page: the tabs of AboutViewModel (from the Locator), the chosen tab's
 * control, the company website and the copyright; it just loads that markup.
 */
using System.Windows.Controls;

namespace sydavia.common.ui.View
{
    /// <summary>
    /// Interaction logic for AboutPage.xaml
    /// </summary>
    public partial class AboutPage : Page
    {
        public AboutPage()
        {
            InitializeComponent();
        }
    }
}
