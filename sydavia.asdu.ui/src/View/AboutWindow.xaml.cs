/*
 * Code-behind for the about window, which hosts the common about page; the tray opens it on its
 * own thread.
 */
namespace sydavia.asdu.ui.View
{
    public partial class AboutWindow
    {
        public AboutWindow()
        {
            InitializeComponent();
        }
    }
}
