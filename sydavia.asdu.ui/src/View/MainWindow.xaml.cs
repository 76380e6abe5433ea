using System;
using System.ComponentModel;
using System.Windows;
using sydavia.asdu.ui.Properties;
using sydavia.asdu.ui.ViewModel;
using sydavia.common.ui;

namespace sydavia.asdu.ui.View
{
    /// <summary>
    ///     Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        private readonly MainViewModel _vm;

        public MainWindow()
        {
            InitializeComponent();

            // Set all ViewModel, makes MVVM
            _vm = DataContext as MainViewModel;
            // The markup takes the view model from the Locator, so it is there only after
            // InitializeComponent; it receives the window so it can close it.
            _vm.Window = this;
        }

        //Close Window Refrence
        public void CloseWindow()
        {
            Close();
        }

        /// <summary>
        /// Placement is restored once the window handle exists but before it is shown, so it opens
        /// where it last closed.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            WindowPlacement.SetPlacement(this, Settings.Default.MainWindowPlacement);
            base.OnSourceInitialized(e);
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Placement is saved on every close, including Close_Click and CloseWindow, then persisted
        /// to user settings.
        /// </summary>
        private void MainWindow_OnClosing(object sender, CancelEventArgs e)
        {
            Settings.Default.MainWindowPlacement = this.GetPlacement();
            Settings.Default.Save();
        }
    }
}
