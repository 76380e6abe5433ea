/*
 * Lets the user empty the search filter text box, either by pressing Escape while it has focus or
 * by clicking the clear button.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace sydavia.asdu.ui.View
{
    /// <summary>
    /// Interaction logic for SoftwarePage.xaml
    /// </summary>
    public partial class SoftwarePage
    {
        public SoftwarePage()
        {
            InitializeComponent();
        }

        private void SearchFilterTextBoxKeyDown(object sender, KeyEventArgs e)
        {
            if (!(sender is TextBox tb))
            {
                return;
            }

            // Other keys are left alone, so normal typing is unaffected.
            if (e.Key == Key.Escape)
            {
                tb.Text = "";
            }
        }

        private void ClearButtonClick(object sender, RoutedEventArgs e)
        {
            this.SearchFilterTextBox.Text = "";
        }
    }
}
