/*
 * Lists the installer's package components and shows a status banner that hides itself after a
 * delay. Installer events either rebuild the list on the UI thread or set the banner text. Load
 * rebuilds the list each time and shows the checking-for-updates text on the first load only.
 * Cleanup removes both installer subscriptions.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using sydavia.asdu.ui.Model;
using sydavia.asdu.ui.Properties;
using sydavia.common.ui.Model;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using MessageHubCommon;
using Application = System.Windows.Application;

namespace sydavia.asdu.ui.ViewModel
{
  public class PackagePageViewModel : ViewModelBase
  {
    private readonly INavigationService _navigationService;
    private readonly IOnUiThread _onUiThread;
    private bool _showPackageStatus;
    private string _packageStatusText;

    public ICommand LoadCommand { get; }

    public ObservableCollection<SoftwareViewModel> Software { get; }
    private readonly IPackageInstaller _packageInstaller;
    private readonly ILogger _log;
    private bool _loadedOnce;

    public bool ShowPackageStatus
    {
      get { return _showPackageStatus; }
      set { Set(ref _showPackageStatus, value); }
    }

    public string PackageStatusText
    {
      get { return _packageStatusText; }
      set { Set(ref _packageStatusText, value); }
    }

    public PackagePageViewModel(IPackageInstaller packageInstaller, INavigationService navigationService, IOnUiThread onUiThread, Func<string, ILogger> loggerFactory)
    {
      _log = loggerFactory?.Invoke(GetType().Name);
      _navigationService = navigationService;
      _packageInstaller = packageInstaller;
      _packageInstaller.PackageStatusEventHandler += PackageStatusEventHandler;
      _packageInstaller.PackageListUpdatedEventHandler += PackageListUpdatedEventHandler;
      _onUiThread = onUiThread;
      Software = new ObservableCollection<SoftwareViewModel>();

      LoadCommand = new RelayCommand(Load);
      RunDesignerInitialization();
    }

    private void PackageListUpdatedEventHandler(object sender, EventArgs e)
    {
      _onUiThread.Run(() =>
      {
        // The rebuild runs synchronously on the application dispatcher, because Software is bound
        // to the view and must be changed on that thread.
        Application.Current.Dispatcher.Invoke(PopulateSoftware);
      });
    }

    private void PackageStatusEventHandler(object sender, PackageStatusEventArg e)
    {
      Application.Current.Dispatcher.Invoke(() =>
      {
        PackageStatusText = e.Status;
        ShowPackageStatus = true;
      });

      // Blocks the thread that raised the event for the whole delay, so the installer's call
      // returns only after the banner has been hidden again.
      System.Threading.Thread.Sleep(e.IsError ? 10000 : 3000); //keep the message showing longer on errors
      Application.Current.Dispatcher.Invoke(() =>
      {
        PackageStatusText = "";
        ShowPackageStatus = false;
      });
    }

    private void RunDesignerInitialization()
    {
      // Only in the designer is the list filled at construction; at run time, Load fills it.
      if (IsInDesignMode)
      {
        PopulateSoftware();
      }
    }

    private void Load()
    {
      PopulateSoftware();
      // The list is rebuilt on every load, but the banner text is set only once per instance.
      if (_loadedOnce)
      {
        return;
      }
      ShowPackageStatus = true;
      PackageStatusText = Resources.PackagePageViewModel_Load_Checking_for_updates_to_your_system;
      _loadedOnce = true;
    }

    public override void Cleanup()
    {
      _packageInstaller.PackageStatusEventHandler -= PackageStatusEventHandler;
      _packageInstaller.PackageListUpdatedEventHandler -= PackageListUpdatedEventHandler;
      base.Cleanup();
    }
    private void PopulateSoftware()
    {
      _log?.Info("Populating software for package install");
      foreach (var softwareItem in Software)
      {
        // Old items are cleaned up before Clear discards them, and new ones are built from the
        // installer's current components, so no item survives a rebuild.
        softwareItem.Cleanup();
      }
      Software.Clear();
      // Descending by title, so "Zeta" is listed before "Alpha".
      foreach (var sm in _packageInstaller.PackageComponents.OrderByDescending(i => i.Title))
      {
        Software.Add(new SoftwareViewModel(sm, _navigationService));
      }
      _log?.Info("Software populated for package install");
    }
  }
}
