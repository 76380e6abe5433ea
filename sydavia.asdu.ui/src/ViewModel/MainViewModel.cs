/*
 * Keeps the main window's page in step with the package installer: the package page while a
 * package is installing, otherwise the software page. An installer property change is passed to
 * the UI thread. There it first reopens the main window through the tray icon's open command and
 * then navigates. This view model also provides the settings toggle and a manual update check, and
 * the tray menu reuses that update-check command.
 */
using System;
using System.Windows;
using sydavia.asdu.ui.Model;
using sydavia.asdu.ui.View;
using sydavia.common.ui.Model;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using MessageHubCommon;

namespace sydavia.asdu.ui.ViewModel
{
  public class MainViewModel : ViewModelBase
  {
    private readonly INavigationService _navigationService;
    private readonly ISoftwareProvider _provider;
    private readonly ILogger _log;
    private readonly IPackageInstaller _packageInstaller;

    public MainViewModel(ISoftwareProvider provider, IPackageInstaller packageInstaller, INavigationService navigationService, Func<string, ILogger> loggerFactory)
    {
      _provider = provider;
      _navigationService = navigationService;
      _log = loggerFactory(GetType().Name);
      _packageInstaller = packageInstaller;
      // Cleanup removes this subscription; until then, the installer holds a reference to this
      // instance and keeps calling it.
      _packageInstaller.PropertyChanged += PackageInstallerOnPropertyChanged;
      _navigationService = navigationService;
      LoadCommand = new RelayCommand(Load);
      SettingsCommand = new RelayCommand(Settings);
      CheckForUpdatesCommand = new RelayCommand(UpdateCheck);
    }

    private void PackageInstallerOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      // Changes to other installer properties are ignored.
      if (e.PropertyName.Equals(nameof(IPackageInstaller.InstallingPackage)))
      {
        // Invoke blocks the thread that raised the event until the window has been shown and the
        // page changed.
        Application.Current.Dispatcher.Invoke(() =>
        {
          var openWindow = new ViewModelLocator().NotifyIcon?.OpenCommand;
          if (openWindow != null && openWindow.CanExecute(null))
          {
            openWindow.Execute(null);
          }
          _navigationService.NavigateTo(_packageInstaller.InstallingPackage ? NavigationConstants.Package : NavigationConstants.Software);
        });
      }
    }

    private void UpdateCheck()
    {
      try
      {
        _provider.CheckForUpdates(false);
      }
      catch (Exception ex)
      {
        // Any exception is logged with its stack trace and reported in a message box, so a failed
        // check does not escape the command.
        _log?.Error("Error checking for updates:  " + ex.Message + " " + ex.StackTrace);
        MessageBox.Show(Properties.Resources.SoftwarePageViewModel_UpdateCheckFailed, Properties.Resources.SoftwarePageViewModel_UpdateCheckFailed_Caption, MessageBoxButton.OK, MessageBoxImage.Error);
      }
    }

    private void Settings()
    {
      var nextView = _navigationService.CurrentPageKey == NavigationConstants.Configuration ? NavigationConstants.Software : NavigationConstants.Configuration;
      _navigationService.NavigateTo(nextView);
    }

    private void Load()
    {
      _navigationService.NavigateTo(_packageInstaller.InstallingPackage ? NavigationConstants.Package : NavigationConstants.Software);
    }


    public override void Cleanup()
    {
      _packageInstaller.PropertyChanged -= PackageInstallerOnPropertyChanged;
      base.Cleanup();
    }

    public RelayCommand LoadCommand { get; }
    public RelayCommand SettingsCommand { get; set; }

    public RelayCommand CheckForUpdatesCommand { get; set; }

    public MainWindow Window { get; set; }
  }
}
