/*
 * Represents one tab of the software page: a display name, the software listed in it and the
 * selected item. Only the Installed tab counts its items that have updates, and it recomputes the
 * count whenever its list changes.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using sydavia.asdu.common.Enums;
using sydavia.asdu.ui.Properties;
using GalaSoft.MvvmLight;

namespace sydavia.asdu.ui.ViewModel
{
  public class SoftwareModeViewModel : ObservableObject
  {
    private string _displayName;
    private SoftwareViewModel _selectedSoftware;
    private int _updateCount;

    public string DisplayName
    {
      get { return _displayName; }
      set { Set(ref _displayName, value); }
    }

    public SoftwareModeViewModel(SoftwareMode mode)
    {
      Software = new ObservableCollection<SoftwareViewModel>();
      Mode = mode;
      switch (mode)
      {
        case SoftwareMode.Installed:
          DisplayName = Resources.SoftwarePageViewModel_StatusText_Installed;
          // Only the Installed tab subscribes; a mode other than the two handled here leaves
          // DisplayName unset.
          Software.CollectionChanged += Software_CollectionChanged;
          break;

        case SoftwareMode.AddFeature:
          DisplayName = Resources.SoftwareMode_Add_Features_txt;
          break;
      }
    }

    private void Software_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      if (Mode == SoftwareMode.Installed)
      {
        // Example: items in UpdatesAvailable, DownloadedUpdatesAvailable and Installed give 2. The
        // count is redone on adds, removes and clears, not when an item's State changes in place.
        UpdateCount = Software.Count(s => s.State == SoftwareStates.UpdatesAvailable || s.State == SoftwareStates.DownloadedUpdatesAvailable);
      }
    }

    public SoftwareMode Mode { get; set; }
    public SoftwareViewModel SelectedSoftware
    {
      get { return _selectedSoftware; }
      set { Set(ref _selectedSoftware, value); }
    }
    public ObservableCollection<SoftwareViewModel> Software { get; set; }

    public int UpdateCount
    {
      get { return _updateCount; }
      set { Set(ref _updateCount, value); }
    }
  }
}
