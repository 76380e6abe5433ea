/*
 * Wraps one SoftwareModel for display as a software entry, re-raising its property changes and
 * deriving the button texts, status flags and commands from its state. The constructor copies the
 * release notes and find-out-more text, fixes a sort priority, builds the commands and subscribes
 * to the model's PropertyChanged, and Cleanup unsubscribes. Model changes come in through
 * ModelOnPropertyChanged, which forwards the name and re-raises the properties derived from State.
 * On progress below 100 it also moves a NotInstalled or UpdatesAvailable model into the matching
 * downloading state. The commands call into the model and then re-raise the command and property
 * notifications that depend on the result.
 */
using System;
using System.ComponentModel;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using sydavia.asdu.common;
using sydavia.asdu.common.Enums;
using sydavia.asdu.ui.Model;
using sydavia.common.ui.Model;
using GalaSoft.MvvmLight.Messaging;

namespace sydavia.asdu.ui.ViewModel
{
   /// <summary>
   ///    This class contains properties that a View can data bind to.
   /// </summary>
   public class SoftwareViewModel : ViewModelBase
   {
      private readonly SoftwareModel _model;
      private readonly INavigationService _navigationService;
      /// <summary>
      /// Copied from the model once in the constructor; later model changes of its release notes or
      /// find-out-more content do not rewrite these two fields.
      /// </summary>
      private string _releaseNotes;
      private string _findOutMore;


      /// <summary>
      ///    Initializes a new instance of the SoftwareViewModel class.
      /// </summary>
      public SoftwareViewModel(SoftwareModel model, INavigationService navigationService)
      {
         _navigationService = navigationService;
         // With a null model, construction stops here, leaving _model, the commands and the copied
         // texts unset.
         if (model == null)
         {
            return;
         }

         _model = model;
         _model.PropertyChanged += ModelOnPropertyChanged;
         // Going through the setters also sets ExpandFullDetailsView, so after these two lines it
         // is null when both texts are empty and false otherwise.
         this.ReleaseNotes = _model.ReleaseNotes;
         this.FindOutMore  = _model.FindOutMoreContent;
         // Computed once; PrioritySortOrder has no setter, so a later change of State does not
         // reorder the entry.
         this.PrioritySortOrder = this.DeterminePrioritySortOrder();

         this.ModifyCommand = new RelayCommand(this.Modify, this.CanModify);
         this.ExecuteCommand = new RelayCommand(this.Execute, this.CanExecute);
         this.CancelCommand = new RelayCommand(this.Cancel);
         this.ViewEventsCommand = new RelayCommand(this.ViewEvents);
         this.ExpandMoreDetailsCommand = new RelayCommand(this.ExpandMoreDetails, this.CanExpandMoreDetails);

         // Writes through to the model, so a model already reporting progress, for example 40,
         // shows its bar at once.
         this.ShowProgress =  _model.Progress > 0;
      }

      /// <summary>
      /// Installed entries sort last with int.MaxValue, the one component id below sorts first with
      /// 0, and every other entry gets 1000. Installed is tested first, so that component also gets
      /// int.MaxValue once installed.
      /// </summary>
      private int DeterminePrioritySortOrder()
      {
         var sortOrder = 1000;
         if (this._model.State == SoftwareStates.Installed)
         {
            sortOrder = int.MaxValue;
         }
         else if (this._model.ComponentId.ToString().Equals("85b17352-82e5-46e9-9119-b0ffeb0c7df6", StringComparison.OrdinalIgnoreCase))
         {
            sortOrder = 0;
         }

         return sortOrder;
      }

      /// <summary>
      /// Null marks that there is nothing to expand. Release notes count as empty when whitespace,
      /// but find-out-more text only when null or empty: ReleaseNotes "  " with FindOutMore ""
      /// gives null, while FindOutMore " " gives false. Each setter call resets an expanded view to
      /// false.
      /// </summary>
      private void UpdateExpandFullDetailsView()
      {
         if (string.IsNullOrWhiteSpace(this._releaseNotes) && string.IsNullOrEmpty(this._findOutMore))
         {
            this.ExpandFullDetailsView = null;
         }
         else
         {
            this.ExpandFullDetailsView = false;
         }
      }

      /// <summary>
      /// Tests the model's release notes, not the copied field or the find-out-more text, so an
      /// entry with only find-out-more content has a false ExpandFullDetailsView but a disabled
      /// command.
      /// </summary>
      public bool CanExpandMoreDetails => this.ExpandFullDetailsView != null && !string.IsNullOrWhiteSpace(this._model.ReleaseNotes);

      /// <summary>
      /// Toggles between collapsed and expanded; the null state is left as it is.
      /// </summary>
      private void ExpandMoreDetails()
      {
         if (!this.ExpandFullDetailsView.HasValue)
         {
            return;
         }
         this.ExpandFullDetailsView = !this.ExpandFullDetailsView;
      }


      private void ViewEvents()
      {
         // Cancels the model's running action and hides progress before leaving for the
         // configuration events view.
         this.Cancel();
         this._navigationService.NavigateTo(NavigationConstants.Configuration,NavigationConstants.ViewEvents);
      }

      /// <summary>
      /// Enabled when no bar is shown or the progress, truncated to int, is 100; 99.9 truncates to
      /// 99 and keeps the command disabled. CanModify uses the same rule.
      /// </summary>
      private bool CanExecute()
      {
         return !this.ShowProgress || (int)this._model.Progress == 100;
      }

      private bool CanModify()
      {
         return !this.ShowProgress || (int)this._model.Progress == 100;
      }

      /// <summary>
      /// After the model acts, the command's enabled state and Modifiable are re-queried, since
      /// both read ShowProgress and the model's values.
      /// </summary>
      private void Modify()
      {
         this._model.Modify();
         this.ModifyCommand.RaiseCanExecuteChanged();
         this.RaisePropertyChanged("Modifiable");
      }
      /// <summary>
      /// Clears ShowProgress before re-raising, so CanExecute and CanModify then return true and
      /// Modifiable can become true again.
      /// </summary>
      private void Cancel()
      {
         this._model.Cancel();
         this.ShowProgress = false;
         this.ExecuteCommand.RaiseCanExecuteChanged();
         this.ModifyCommand.RaiseCanExecuteChanged();
         this.RaisePropertyChanged("Modifiable");
      }
      private void ModelOnPropertyChanged(object sender, PropertyChangedEventArgs e)
      {
         // Every model property name is forwarded as it is, so bindings to same-named pass-through
         // properties such as Title, Progress or ErrorText update.
         this.RaisePropertyChanged(e.PropertyName);
         if (e.PropertyName.Equals("Progress"))
         {
            // Progress below 100 can arrive while the state still reads NotInstalled or
            // UpdatesAvailable. A
            // progress of 100 hides the bar, unless an error is showing, in which case the bar
            // stays visible next to the error.
            if (this._model.Progress < 100)
            {
               this.VerifyCorrectState(this._model.Progress);
            }
            else if (!this.ShowErrorText)
            {
               this.ShowProgress = false;
            }
         }
         else if (e.PropertyName.Equals("State"))
         {
            // The names raised here are the derived properties that read State; State itself was
            // already forwarded above.
            this.RaisePropertyChanged("State");
            this.RaisePropertyChanged("ActionText");
            this.RaisePropertyChanged("StatusText");
            this.RaisePropertyChanged("ActionAvailable");
            this.RaisePropertyChanged("Modifiable");
            this.RaisePropertyChanged("ShowStatus");
            this.RaisePropertyChanged("ShowActionStatus");
            this.RaisePropertyChanged("ShowErrorText");

            // Runs the CanExecuteChanged raises on the UI dispatcher thread, whichever thread the
            // model raised its event on.
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
               this.ExecuteCommand.RaiseCanExecuteChanged();
               this.ModifyCommand.RaiseCanExecuteChanged();
            });
         }
         else if (e.PropertyName.Equals("ErrorText"))
         {
            // ShowErrorText is derived from ErrorText, so forwarding ErrorText alone would leave
            // it stale.
            this.RaisePropertyChanged("ShowErrorText");
         }
      }

      /// <summary>
      /// Only NotInstalled and UpdatesAvailable are moved, to Downloading and
      /// DownloadingUpdatesAvailable; any other state leaves the model untouched. The incoming
      /// progress is written back after the state change.
      /// </summary>
      private void VerifyCorrectState(double currentProgress)
      {
         switch (this.State)
         {
            case SoftwareStates.NotInstalled:
               this._model.State = SoftwareStates.Downloading;
               this.ShowProgress = true;
               this._model.Progress = currentProgress;
               break;

            case SoftwareStates.UpdatesAvailable:
               this._model.State = SoftwareStates.DownloadingUpdatesAvailable;
               this.ShowProgress = true;
               this._model.Progress = currentProgress;
               break;
         }
      }

      private void Execute()
      {
         this._model.Execute();
         this.ExecuteCommand.RaiseCanExecuteChanged();
         this.RaisePropertyChanged("StatusText");
      }

      public RelayCommand ExecuteCommand { get; }

      public RelayCommand ModifyCommand { get; }

      public RelayCommand CancelCommand { get; }

      public RelayCommand ViewEventsCommand { get; }

      public RelayCommand ExpandMoreDetailsCommand { get; }

      public Guid Id => this._model.ComponentId;

      public string Title => _model.Title;

      public string Description => _model.Description;

      /// <summary>
      /// Requires the model's flag, the Installed state and no visible progress bar. Cancel and
      /// Modify re-raise it, because setting ShowProgress raises nothing in this class.
      /// </summary>
      public bool Modifiable => this._model.Modifiable && this.State == SoftwareStates.Installed && !this.ShowProgress;

      public SoftwareStates State => _model.State;

      public string SoftwareType => this._model.SoftwareType;

      public double Progress => _model.Progress;

      public string ErrorText => _model.ErrorText;

      public bool ShowErrorText => !string.IsNullOrWhiteSpace(_model.ErrorText);

      public string ReleaseNotes
      {
         get => _releaseNotes;
         set
         {
            this.Set(ref this._releaseNotes, value);
            this.UpdateExpandFullDetailsView();
         }
      }

      public string FindOutMore
      {
         get => _findOutMore;
         set
         {
            this.Set(ref this._findOutMore, value);
            this.UpdateExpandFullDetailsView();
         }
      }

      private bool _visible = true;
     
      public string Company => this._model.Company;

      public string Version => this._model.Version;

      public string UpdatesVersion => this._model.UpdatesVersion;

      public int PrioritySortOrder { get; }

      public bool Visible
      {
         get => _visible;
         set => this.Set(ref this._visible, value);
      }

      private bool? _expandFullDetailsView;

      public bool? ExpandFullDetailsView
      {
         get => _expandFullDetailsView;
         set => this.Set(ref this._expandFullDetailsView, value);
      }

      /// <summary>
      /// Stored on the model, not here, so setting it raises no notification of its own. A binding
      /// updates only if the model raises ShowProgress, which ModelOnPropertyChanged forwards.
      /// </summary>
      public bool ShowProgress
      {
         get => _model.ShowProgress;
         set => _model.ShowProgress = value;
      }

      /// <summary>
      /// The four states whose ActionText names an action: Download, Update or Install.
      /// </summary>
      public bool ActionAvailable => this.State == SoftwareStates.NotInstalled || this.State == SoftwareStates.Downloaded ||
                                     this.State == SoftwareStates.UpdatesAvailable ||
                                     this.State == SoftwareStates.DownloadedUpdatesAvailable;

      /// <summary>
      /// A component not yet downloaded gets the Download text through the default branch.
      /// </summary>
      public string ActionText
      {
         get
         {
            switch (this.State)
            {
               case SoftwareStates.UpdatesAvailable:
                  
                  return Properties.Resources.SoftwareViewModel_ActionText_Update;

               case SoftwareStates.Downloaded:
               case SoftwareStates.DownloadedUpdatesAvailable:
                  return Properties.Resources.SoftwareViewModel_ActionText_Install;

               case SoftwareStates.Installed:
                  return Properties.Resources.SoftwareViewModel_ActionText_Run;

               default:
                  return Properties.Resources.SoftwareViewModel_ActionText_Download;
            }
         }
      }

      public string StatusText
      {
         get
         {
            switch (this.State)
            {
               case SoftwareStates.Installed:
                  return Properties.Resources.SoftwarePageViewModel_StatusText_Installed;
               case SoftwareStates.Downloading:
               case SoftwareStates.DownloadingUpdatesAvailable:
                  return Properties.Resources.SoftwarePageViewModel_StatusText_Downloading;
               case SoftwareStates.Installing:
               case SoftwareStates.InstallingUpdatesAvailable:
                  return Properties.Resources.SoftwarePageViewModel_StatusText_Installing;
               default:
                  // States with no case here, such as NotInstalled, Downloaded or
                  // UpdatesAvailable, get this literal rather than a resource string.
                  return "Unavailable";
            }
         }
      }

      /// <summary>
      /// ShowActionStatus and ShowStatus split on Installed, and both are false while an action is
      /// available or the entry is modifiable. Installing has no action and is not Installed, so
      /// only ShowActionStatus is true. Installed with a visible bar is not modifiable, so only
      /// ShowStatus is true.
      /// </summary>
      public bool ShowActionStatus => !this.ActionAvailable && !this.Modifiable && this.State != SoftwareStates.Installed;

      public bool ShowStatus => !this.ActionAvailable && !this.Modifiable && this.State == SoftwareStates.Installed;

      public override void Cleanup()
      {
         // Detaches from the model so its later PropertyChanged events no longer reach this
         // instance.
         this._model.PropertyChanged -= this.ModelOnPropertyChanged;
         base.Cleanup();
      }
   }
}
