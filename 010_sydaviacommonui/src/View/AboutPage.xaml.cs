/*
 * Code-behind for a page whose markup holds only a TransitionFrame; it just loads that markup.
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
