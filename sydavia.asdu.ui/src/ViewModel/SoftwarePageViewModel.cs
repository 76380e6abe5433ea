/*
 * Presents the provider's software on two tabs, Installed and AddFeature, filtered by free-text
 * search. A full rebuild sorts every item into one tab by its state. Provider events either
 * trigger that rebuild, move items between tabs without rebuilding, or set the Updating flag shown
 * while an update check runs. IsOffline follows the provider's availability and makes Updating
 * read false.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using sydavia.asdu.common.Enums;
using sydavia.asdu.ui.Model;
using sydavia.asdu.ui.Properties;
using sydavia.common.ui.Model;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using MessageHubCommon;

namespace sydavia.asdu.ui.ViewModel
{
  public class SoftwarePageViewModel : ViewModelBase
  {
    private SoftwareModeViewModel _selectedModeFilter;
    private string _searchFilter;
    private readonly INavigationService _navigationService;
    private readonly IOnUiThread _onUiThread;
    private bool _updating;
    private readonly ISoftwareProvider _provider;
    private readonly ILogger _log;
    /// <summary>
    /// Stays null until availability is first reported; IsOffline reads null as online.
    /// </summary>
    private bool? _isOffline;

    public ObservableCollection<SoftwareModeViewModel> ModeFilters { get; }

    public SoftwareModeViewModel SelectedModeFilter
    {
      get { return _selectedModeFilter; }
      set { Set(ref _selectedModeFilter, value); }
    }

    public string SearchFilter
    {
      get { return _searchFilter; }
      set { Set(ref _searchFilter, value); }
    }

    public ICommand LoadCommand { get; }

    public SoftwarePageViewModel(ISoftwareProvider provider, INavigationService navigationService, IOnUiThread onUiThread, Func<string, ILogger> loggerFactory)
    {
      _log = loggerFactory?.Invoke(GetType().Name);
      _navigationService = navigationService;
      _provider = provider;
      _provider.PropertyChanged += ProviderOnPropertyChanged;
      _provider.SoftwareUpdatedEventHandler += SoftwareUpdatedEventHandler;
      _onUiThread = onUiThread;
      ModeFilters = new ObservableCollection<SoftwareModeViewModel>
      {
        new SoftwareModeViewModel(SoftwareMode.Installed),
        new SoftwareModeViewModel(SoftwareMode.AddFeature),
      };
      // Assigned to the field, so no change is raised during construction; the Installed tab
      // starts selected.
      _selectedModeFilter = ModeFilters.FirstOrDefault();
      PropertyChanged += OnPropertyChanged;
      UpdateCheckCommand = new RelayCommand(UpdateCheck);
      LoadCommand = new RelayCommand(Load);
      RunDesignerInitialization();
    }

    private void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      // Every change of search text rebuilds both tabs.
      if (e.PropertyName == nameof(SearchFilter))
      {
        PopulateSoftware();
      }
    }

    private void RunDesignerInitialization()
    {
      if (IsInDesignMode)
      {
        PopulateSoftware();
      }
    }

    public bool IsOffline
    {
      get { return _isOffline == true; }
      set { Set(ref _isOffline, value); }
    }

    private void ProviderOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      if (e.PropertyName != nameof(ISoftwareProvider.IsAvailable))
      {
        return;
      }
      // Only IsOffline raises a change here, although Updating's value also depends on it.
      IsOffline = !_provider.IsAvailable;
    }

    private void Load()
    {
      PopulateSoftware();
      // Load also resets the selection to the Installed tab.
      SelectedModeFilter = ModeFilters.FirstOrDefault();
    }

    private void UpdateCheck()
    {
      try
      {
        // After a successful call, Updating stays true until the next rebuild or a failure
        // notification resets it.
        Updating = true;
        _provider.CheckForUpdates(false);
      }
      catch (Exception ex)
      {
        _log?.Error("Error checking for updates:  " + ex.Message + " " + ex.StackTrace);
        Updating = false;
        MessageBox.Show(Resources.SoftwarePageViewModel_UpdateCheckFailed, Resources.SoftwarePageViewModel_UpdateCheckFailed_Caption, MessageBoxButton.OK, MessageBoxImage.Error);
      }
    }
    private void NotifyUserUpdateCheckFailed()
    {
      // This failure reaches the user as a provider notification rather than a message box;
      // Updating is reset afterwards.
      _provider.ShowNotificationMessage("SoftwareProvider", Resources.SoftwarePageViewModel_UpdateCheckFailed_Caption, Resources.SoftwarePageViewModel_UpdateCheckFailed, SoftwareNotificationType.Error, "ShowMainWindow");
      Updating = false;
    }

    private void PopulateSoftware()
    {
      // Both lists are cleared before they are refilled, so an item appears in exactly one tab; the
      // items cleared stop listening to their models.
      var filteredModes = ModeFilters.ToDictionary(i => i.Mode, i => i);
      foreach (var pair in filteredModes)
      {
        foreach (var softwareItem in pair.Value.Software)
        {
          softwareItem.Cleanup();
        }
        pair.Value.Software.Clear();
      }
      foreach (var sm in _provider.GetSoftware().Where(s =>
                                                       {
                                                         if (_searchFilter == null)
                                                         {
                                                           return true;
                                                         }
                                                         // Spaces and asterisks both separate tokens, so
                                                         // "foo*2" and "foo 2" search alike; a filter made
                                                         // only of separators matches everything.
                                                         var searchTokens = _searchFilter.Split(new[] { ' ', '*' }, StringSplitOptions.RemoveEmptyEntries);
                                                         if (searchTokens.Length == 0)
                                                         {
                                                           return true;
                                                         }
                                                         // Title and version are joined without a gap: Title
                                                         // "Foo Tool" and Version "2.1" give "Foo Tool2.1",
                                                         // which matches "foo", "2.1" and even "tool2".
                                                         var softwareDetail = s.Title + s.Version;
                                                         // Every token must appear, in any order and case; &
                                                         // evaluates all tokens rather than stopping at the
                                                         // first miss.
                                                         return searchTokens.Aggregate(true, (current, searchToken) => current & softwareDetail.IndexOf(searchToken, StringComparison.CurrentCultureIgnoreCase) >= 0);
                                                       })
                                                       .OrderByDescending(i => i.Title))
      {
        var svm = new SoftwareViewModel(sm, _navigationService);
        // Every state not listed below goes to Installed, including UpdatesAvailable and the
        // other update states.
        var mode = SoftwareMode.Installed;
        switch (sm.State)
        {
          case SoftwareStates.NotInstalled:
          case SoftwareStates.Installing:
          case SoftwareStates.Downloaded:
          case SoftwareStates.Downloading:
            mode = SoftwareMode.AddFeature;
            break;
        }
        // Both modes are keys in the dictionary, so this lookup always finds a tab.
        filteredModes[mode].Software.Add(svm);
      }
      // A finished rebuild ends any update check shown as running in the view.
      Updating = false;
    }

    private void SoftwareUpdatedEventHandler(object sender, SoftwareListUpdateEventArg eventArgs)
    {
      _onUiThread.Run(() =>
      {
        // State changes only move items between tabs, UpdateCheck and UpdateCheckFailed only touch
        // Updating, and every other update type rebuilds both tabs.
        switch (eventArgs.UpdateType)
        {
          case SoftwareListUpdateType.State:
            UpdateSoftwareModes();
            break;
          case SoftwareListUpdateType.UpdateCheck:
            Updating = true;
            break;
          case SoftwareListUpdateType.UpdateCheckFailed:
            NotifyUserUpdateCheckFailed();
            break;
          default:
            // The rebuild runs synchronously on the application dispatcher, because the tab lists
            // are bound to the view.
            Application.Current.Dispatcher.Invoke(PopulateSoftware);
            break;
        }
      });
    }

    private void UpdateSoftwareModes()
    {
      // Only the selected tab is checked. Items that should leave the other tab stay there until
      // that tab is selected and another state change arrives, or until a rebuild.
      switch (SelectedModeFilter.Mode)
      {
        case SoftwareMode.Installed:
          SyncModeUpdates();
          break;
        case SoftwareMode.AddFeature:
          SyncModeAddFeature();
          break;
      }
    }

    private void SyncModeAddFeature()
    {
      var filteredModes = ModeFilters.ToDictionary(i => i.Mode, i => i);
      // Reverse copies the list before it is walked, so removing items inside the loop is allowed.
      foreach (var softwareItem in filteredModes[SoftwareMode.AddFeature].Software.Reverse())
      {
        // These four states are the ones PopulateSoftware puts in AddFeature; an item in any other
        // state moves to Installed.
        if (softwareItem.State != SoftwareStates.NotInstalled
            && softwareItem.State != SoftwareStates.Downloaded
            && softwareItem.State != SoftwareStates.Installing
            && softwareItem.State != SoftwareStates.Downloading)
        {
          filteredModes[SoftwareMode.AddFeature].Software.Remove(softwareItem);
          // A moved item goes to the end of the list rather than to its title-sorted place, and
          // adding it to Installed recounts UpdateCount.
          filteredModes[SoftwareMode.Installed].Software.Add(softwareItem);
        }
      }
    }

    /// <summary>
    /// An Installed item whose state is none of these moves to AddFeature. These are the states
    /// PopulateSoftware puts in Installed, so an item moves only to the tab a rebuild gives it.
    /// </summary>
    private void SyncModeUpdates()
    {
      var filteredModes = ModeFilters.ToDictionary(i => i.Mode, i => i);
      foreach (var softwareItem in filteredModes[SoftwareMode.Installed].Software.Reverse())
      {
        if (softwareItem.State != SoftwareStates.Installed
            && softwareItem.State != SoftwareStates.DownloadedUpdatesAvailable
            && softwareItem.State != SoftwareStates.DownloadingUpdatesAvailable
            && softwareItem.State != SoftwareStates.UpdatesAvailable
            && softwareItem.State != SoftwareStates.InstallingUpdatesAvailable
            && softwareItem.State != SoftwareStates.PendingDownload
            && softwareItem.State != SoftwareStates.PendingInstall
            && softwareItem.State != SoftwareStates.Mounted)
        {
          filteredModes[SoftwareMode.Installed].Software.Remove(softwareItem);
          // The item is appended at the end of AddFeature; removing it from Installed recounts
          // that tab's updates.
          filteredModes[SoftwareMode.AddFeature].Software.Add(softwareItem);
        }
      }
    }

    public ICommand UpdateCheckCommand { get; }

    public bool Updating
    {
      // Reads false whenever the page is offline, whatever _updating holds; the setter stores the
      // value either way.
      get { return !IsOffline && _updating; }
      set { Set(ref _updating, value); }
    }

    public override void Cleanup()
    {
      // Removes both provider subscriptions, so the provider no longer calls into this instance.
      _provider.PropertyChanged -= ProviderOnPropertyChanged;
      _provider.SoftwareUpdatedEventHandler -= SoftwareUpdatedEventHandler;
      base.Cleanup();
    }
  }
}
