/*
 * Holds fixed sample values for a software card so the designer can render every part of the card
 * at once. The flags are set to show the status, progress, action and error areas, and the text
 * fields carry placeholder labels.
 */
using sydavia.asdu.ui.Model;
using sydavia.asdu.ui.ViewModel;
using GalaSoft.MvvmLight.CommandWpf;
using System;

namespace sydavia.asdu.ui.Design
{
  public class DesignSoftwareCardViewModel
  {
    public bool ShowErrorText { get; set; } = false;

    /// <summary>
    /// Each command does nothing and can always execute. The final false argument is MvvmLight's
    /// keepTargetAlive, so the command keeps only a weak reference to its delegates.
    /// </summary>
    public RelayCommand ExecuteCommand { get; } = new RelayCommand(() => { }, () => true, false);
    public RelayCommand ModifyCommand { get; } = new RelayCommand(() => { }, () => true, false);
    public RelayCommand CancelCommand { get; } = new RelayCommand(() => { }, () => true, false);
    public RelayCommand ViewEventsCommand { get; } = new RelayCommand(() => { }, () => true, false);
    public RelayCommand ExpandMoreDetailsCommand { get; } = new RelayCommand(() => { }, () => true, false);

    public string Title { get; set; } = "Software Title";
    public string Version { get; set; } = "2.0.0";
    public string Description { get; set; } = "Software Description";

    public bool CanExpandMoreDetails { get; set; } = true;
    /// <summary>
    /// This is nullable and set to true, so the expanded details view is the one shown in the
    /// preview.
    /// </summary>
    public bool? ExpandFullDetailsView { get; set; } = true;
    public string StatusText { get; set; } = "Status Text";
    public bool ShowActionStatus { get; set; } = true;
    public bool ShowStatus { get; set; } = true;
    public bool ActionAvailable { get; set; } = true;
    public bool ShowProgress { get; set; } = true;
    public string ActionText { get; set; } = "Action text";
    public bool Modifiable { get; set; } = true;
    public string FindOutMore { get; set; } = "Find out more";
    public string ReleaseNotes { get; set; } = "Release notes";
    public string ErrorText { get; set; } = "Error Text";
    public double Progress { get; set; } = 33;
    public string UpdatesVersion { get; set; } = "1.0.0";
  }
}
