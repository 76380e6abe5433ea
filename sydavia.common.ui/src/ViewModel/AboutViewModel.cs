using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Input;
using sydavia.common.ui.Model;
using sydavia.common.ui.Properties;
using sydavia.common.ui.View;
using GalaSoft.MvvmLight.CommandWpf;

namespace sydavia.common.ui.ViewModel
{
    public class AboutViewModel : NavigableViewModel
    {
        private ICommand _loadedCommand;
        private ICommand _launchCompanyWebsiteCommand;

        private int _selectedIndex;
        private UserControl _currentNavigationControl;
        private List<SimpleNavigationLocation> _navigationItems;

        public int SelectedIndex
        {
            get => _selectedIndex;
            set => Set(ref _selectedIndex, value);
        }

        public UserControl CurrentNavigationControl
        {
            get => _currentNavigationControl;
            private set => Set(ref _currentNavigationControl, value);
        }

        public List<SimpleNavigationLocation> NavigationItems
        {
            get => _navigationItems;
            private set => Set(ref _navigationItems, value);
        }

        public AboutViewModel()
        {
            // Subscribed before any property is set. Setting NavigationItems also raises the
            // event, but the handler ignores it.
            PropertyChanged += OnPropertyChanged;
            NavigationItems = CreateNavigationItems();
            // The field is already 0, so MVVM Light's Set raises nothing here and no control is
            // built yet; LoadedCommand does that once the view has loaded.
            SelectedIndex = 0;
        }

        /// <summary>
        /// List order fixes the indexes: 0 is the about tab, 1 help, 2 third-party notices.
        /// </summary>
        private static List<SimpleNavigationLocation> CreateNavigationItems()
        {
            return new List<SimpleNavigationLocation>
            {
                new SimpleNavigationLocation(Resources.AboutView_ui_AboutHeader,
                    () => new ApplicationInformation()),
                new SimpleNavigationLocation(Resources.AboutView_ui_Help,
                    () => new SupportControl()),
                new SimpleNavigationLocation(Resources.AboutView_ui_ThirdPartySoftwareHeader,
                    () => new NoticesControl())
            };
        }

        /// <summary>
        /// Created on first access and then cached, so bindings always get the same command.
        /// </summary>
        public ICommand LoadedCommand =>
            _loadedCommand ??= new RelayCommand(SetCurrentNavigationControl);

        public ICommand LaunchCompanyWebsiteCommand =>
            _launchCompanyWebsiteCommand ??= new RelayCommand(LaunchCompanyWebsite);

        private void LaunchCompanyWebsite()
        {
            Process.Start(Resources.CompanyWebsite);
        }

        public string Copyright =>
            Assembly.GetEntryAssembly()?.GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false) is
                AssemblyCopyrightAttribute[] { Length: > 0 } attr
                ? attr[0].Copyright
                : string.Empty;

        private void OnPropertyChanged(object s, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(SelectedIndex))
            {
                SetCurrentNavigationControl();
            }
        }

        private void SetCurrentNavigationControl()
        {
            // An index outside the list throws; an entry with a null factory leaves no control
            // shown.
            CurrentNavigationControl = NavigationItems[SelectedIndex].ControlConstructor?.Invoke();
        }
    }
}
