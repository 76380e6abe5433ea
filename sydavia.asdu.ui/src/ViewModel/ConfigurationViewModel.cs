/*
 * Drives the configuration area through two navigation services. The injected one moves the whole
 * window between the configuration and software pages. A second one, bound to the
 * "SettingsContainer" frame, holds the settings and events pages, plus a toast page in debug mode
 * only. On load, the main service's parameter picks which inner location is selected, and setting
 * SelectedLocation is what navigates the inner frame.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using sydavia.asdu.ui.View.Configuration;
using sydavia.common.ui.Model;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;

namespace sydavia.asdu.ui.ViewModel
{
  public class ConfigurationViewModel : ViewModelBase
  {
    private readonly INavigationService _navigationService;
    private readonly INavigationService _configNavigationService;
    private ICommand _loadedCommand;
    private ICommand _navigateCommand;
    private NavigationLocation _selectedLocation;

    public IEnumerable<NavigationLocation> NavigableLocations { get { return _configNavigationService.NavigableLocations; } }

    public ConfigurationViewModel(INavigationService navigationService)
    {
      SettingsCommand = new RelayCommand(Settings);
      _navigationService = navigationService;

      var nav = new NavigationService("SettingsContainer");
      nav.AddPage<SettingsPageView>("SettingsPage", "Settings");
      nav.AddPage<EventViewerPage>("EventViewerPage", "Events");
      if (ViewModelLocator.IsDebugMode)
      {
        nav.AddPage<TestNotificationPage>("ToastPage", "Toast");
      }

      _configNavigationService = nav;
    }

    private void Settings()
    {
      // Toggles: from the configuration page it goes back to the software page, and from any other
      // page it opens configuration.
      var nextView = _navigationService.CurrentPageKey == NavigationConstants.Configuration ? NavigationConstants.Software : NavigationConstants.Configuration;
      _navigationService.NavigateTo(nextView);
    }

    public ICommand SettingsCommand { get; }

    public ICommand LoadedCommand
    {
      get
      {
        return _loadedCommand
               ??
               (_loadedCommand = new RelayCommand(() =>
               {
                 var navParameter = _navigationService.Parameter as string;
                 // With no parameter, or one of only whitespace, the first location the inner
                 // service lists is selected.
                 if (string.IsNullOrWhiteSpace(navParameter))
                 {
                   SelectedLocation = NavigableLocations.First();
                 }
                 else
                 {
                   // "Page" is appended to the parameter, so "EventViewer" matches the key
                   // "EventViewerPage"; First throws when no key matches.
                   SelectedLocation = NavigableLocations.First(l => l.SourceKey.Equals(navParameter + "Page"));
                 }
               }));
      }
    }

    public ICommand NavigateCommand
    {
      get { return _navigateCommand ?? (_navigateCommand = new RelayCommand<string>(Navigate)); }
    }

    public NavigationLocation SelectedLocation
    {
      get { return _selectedLocation; }
      set
      {
        Set(ref _selectedLocation, value);
        // This runs even when Set found the value unchanged, so reselecting a location navigates
        // again. The value must not be null, because its SourceKey is read here.
        _configNavigationService.NavigateTo(_selectedLocation.SourceKey);
      }
    }

    private void Navigate(string to)
    {
      // Navigates the inner frame by key without touching SelectedLocation, so the selection can
      // differ from the page shown.
      _configNavigationService.NavigateTo(to);
    }
  }
}
