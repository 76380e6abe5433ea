namespace sydavia.asdu.ui.Model
{
    using System;
    using sydavia.asdu.common.Enums;
    using sydavia.asdu.contract.v1;
    using GalaSoft.MvvmLight;
    using MessageHubAgent;

    /// <summary>
    /// Representation of a SYDAVIA software
    /// </summary>
    public class SoftwareModel : ObservableObject
    {
        private readonly AgentBase _agent;

        private SoftwareStates _state = SoftwareStates.NotInstalled;
        private double _progress;
        private bool _showProgress;
        private string _softwareType = string.Empty;
        private string _errorText = string.Empty;
        private string _updatesVersion;

        public SoftwareModel(AgentBase agent)
        {
            this._agent = agent;
        }

        /// <summary>
        /// Occurs when the software state changes.
        /// </summary>
        public EventHandler StateChanged;

        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        /// <value>
        /// The title.
        /// </value>
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>
        /// The description.
        /// </value>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the executable.
        /// </summary>
        /// <value>
        /// The executable.
        /// </value>
        public string Executable { get; set; }

        /// <summary>
        /// Gets or sets the find out more content.
        /// </summary>
        /// <value>
        /// The find out more content.
        /// </value>
        public string FindOutMoreContent { get; set; }

        /// <summary>
        /// Gets or sets the release notes.
        /// </summary>
        /// <value>
        /// The release notes.
        /// </value>
        public string ReleaseNotes { get; set; }

        /// <summary>
        /// Gets or sets the company.
        /// </summary>
        /// <value>
        /// The company.
        /// </value>
        public string Company { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the version.
        /// </summary>
        /// <value>
        /// The version.
        /// </value>
        public string Version { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets a value indicating whether this instance can run unattended.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance can run unattended; otherwise, <c>false</c>.
        /// </value>
        public bool CanRunUnattended { get; set; }

        /// <summary>
        /// Gets a value indicating whether this instance has updates.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance has updates; otherwise, <c>false</c>.
        /// </value>
        public bool HasUpdates => State == SoftwareStates.NotInstalled || State == SoftwareStates.UpdatesAvailable;

        /// <summary>
        /// Gets a value indicating whether this instance is downloaded.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is downloaded; otherwise, <c>false</c>.
        /// </value>
        public bool Downloaded => State == SoftwareStates.Downloaded || State == SoftwareStates.DownloadedUpdatesAvailable;

        /// <summary>
        /// Gets or sets the state.
        /// </summary>
        /// <value>
        /// The state.
        /// </value>
        public SoftwareStates State
        {
            get
            {
                return this._state;
            }

            set
            {
                // Progress is cleared before the new value is normalized, so it is reset even when
                // normalization ends up keeping the same state.
                if (_state != value)
                {
                    // reset progress, when state changes
                    Progress = 0;
                }

                // normalize pending states to the matching downloading/downloaded state
                if (value == SoftwareStates.PendingDownload)
                {
                    // A pending-download report arriving while an install is shown means the
                    // package went back to downloading, so keep the matching "updates available"
                    // flavour instead of storing the pending state itself.
                    if (_state == SoftwareStates.InstallingUpdatesAvailable) value = SoftwareStates.DownloadingUpdatesAvailable;
                    if (_state == SoftwareStates.Installing) value = SoftwareStates.Downloading;
                }
                if (value == SoftwareStates.PendingInstall)
                {
                    // A pending-install report arriving mid-download means the download finished;
                    // map it to the matching downloaded state. Any other current state stores
                    // PendingInstall as given.
                    if (_state == SoftwareStates.DownloadingUpdatesAvailable) value = SoftwareStates.DownloadedUpdatesAvailable;
                    if (_state == SoftwareStates.Downloading) value = SoftwareStates.Downloaded;
                }

                // StateChanged is raised only when the stored value really changes, after
                // normalization; setting the same state twice, or a pending state that maps to the
                // current one, raises nothing.
                if (Set(ref _state, value))
                    StateChanged?.Invoke(this, null);
            }
        }

        /// <summary>
        /// Gets or sets the action id.
        /// </summary>
        /// <value>
        /// The action id.
        /// </value>
        public Guid ActionId { get; set; }

        /// <summary>
        /// Gets or sets the component id.
        /// </summary>
        /// <value>
        /// The component id.
        /// </value>
        public Guid ComponentId { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [show progress].
        /// </summary>
        /// <value>
        /// <c>true</c> if [show progress]; otherwise, <c>false</c>.
        /// </value>
        public bool ShowProgress
        {
            get
            {
                return this._showProgress;
            }

            set
            {
                Set(ref _showProgress, value);
            }
        }

        /// <summary>
        /// Gets or sets the progress.
        /// </summary>
        /// <value>
        /// The progress.
        /// </value>
        public double Progress
        {
            get
            {
                return this._progress;
            }

            set
            {
                Set(ref _progress, value);
            }
        }

        /// <summary>
        /// Gets or sets the type of the software.
        /// </summary>
        /// <value>
        /// The type of the software.
        /// </value>
        public string SoftwareType
        {
            get
            {
                return this._softwareType;
            }

            set
            {
                Set(ref _softwareType, value);
            }
        }

        /// <summary>
        /// Gets or sets the error text.
        /// </summary>
        /// <value>
        /// The error text.
        /// </value>
        public string ErrorText
        {
            get
            {
                return this._errorText;
            }

            set
            {
                // Returning early on an unchanged text means repeating the same error does not
                // roll the state back a second time.
                if (_errorText == value) return;

                Set(ref _errorText, value);
                // A non-empty error undoes an in-flight download or install by stepping back one
                // state; clearing the text to empty leaves the state as it is.
                if (!string.IsNullOrEmpty(_errorText))
                {
                    ReturnToPreviousState();
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is modifiable.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is modifiable; otherwise, <c>false</c>.
        /// </value>
        public bool Modifiable { get; set; }

        /// <summary>
        /// Set raises PropertyChanged only when the value differs, so assigning the same version
        /// again does not notify the view.
        /// </summary>
        public string UpdatesVersion
        {
            get
            {
                return this._updatesVersion;
            }

            set
            {
                Set(ref _updatesVersion, value);
            }
        }

        /// <summary>
        /// Executes the current state.
        /// </summary>
        public void Execute()
        {
            // Clearing the error first goes through the setter; since the text is then empty, this
            // never triggers a state rollback.
            ErrorText = string.Empty;
            BeginSoftwareActionMsgV1 beginMsg = new BeginSoftwareActionMsgV1
            {
                ComponentId = ComponentId,
                ComponentVersion = Version
            };

            // based on state take selected action
            switch (State)
            {
                // update or install
                case SoftwareStates.NotInstalled:
                    // NextSoftwareState is the state the service should move to when this action
                    // ends, while State is the busy state shown meanwhile. Both download cases use
                    // the same task type and differ only in which "updates available" flavour they
                    // carry.
                    beginMsg.NextSoftwareState = SoftwareStates.Downloaded;
                    State = SoftwareStates.Downloading;
                    beginMsg.ActionType = SoftwareTaskTypes.Download;
                    ShowProgress = true;                
                    break;

                // update
                case SoftwareStates.UpdatesAvailable:
                    beginMsg.NextSoftwareState = SoftwareStates.DownloadedUpdatesAvailable;
                    State = SoftwareStates.DownloadingUpdatesAvailable;                    
                    beginMsg.ActionType = SoftwareTaskTypes.Download;
                    ShowProgress = true;                
                    break;

                // install
                case SoftwareStates.Downloaded:
                    beginMsg.NextSoftwareState = SoftwareStates.Installed;
                    State = SoftwareStates.Installing;
                    beginMsg.ActionType = SoftwareTaskTypes.Install;
                    break;

                // Installing a downloaded update finishes in Installed, just like a fresh install,
                // so the "updates available" flag is dropped on success.
                case SoftwareStates.DownloadedUpdatesAvailable:
                    beginMsg.NextSoftwareState = SoftwareStates.Installed;
                    State = SoftwareStates.InstallingUpdatesAvailable;                    
                    beginMsg.ActionType = SoftwareTaskTypes.Install;
                    break;

                // do nothing
                case SoftwareStates.Installing:
                case SoftwareStates.Downloading:
                // Busy and finished states such as Installed fall through here and send nothing,
                // so repeated clicks during an action are ignored.
                default:
                    return;
            }

            _agent.SendMessage(beginMsg);
        }

        /// <summary>
        /// Cancels the current state.
        /// </summary>
        public void Cancel()
        {
            CancelSoftwareActionMsgV1 cancelMsgV1 = new CancelSoftwareActionMsgV1
            {
                ActionId = ActionId
            };

            // The cancel uses ActionId as it currently stands; a default Guid is sent unchanged if
            // no action id has been assigned yet.
            _agent.SendMessage(cancelMsgV1);

            // reset progress
            Progress = 0;
            ShowProgress = false;
            // The state is rolled back locally right after sending, without waiting for the
            // service to confirm the cancel.
            ReturnToPreviousState();            
        }

        /// <summary>
        /// Each busy state maps to the idle state Execute started from, so Execute can be run
        /// again. Any other state is left as it is, which makes this a no-op when nothing is in
        /// progress.
        /// </summary>
        private void ReturnToPreviousState()
        {
            // determine which state to return to
            switch (State)
            {
                // downloading, return to not installed
                case SoftwareStates.Downloading:
                    State = SoftwareStates.NotInstalled;
                    break;

                case SoftwareStates.DownloadingUpdatesAvailable:
                    State = SoftwareStates.UpdatesAvailable;
                    break;

                // installing, return to downloaded
                case SoftwareStates.Installing:
                    State = SoftwareStates.Downloaded;
                    break;

                case SoftwareStates.InstallingUpdatesAvailable:
                    State = SoftwareStates.DownloadedUpdatesAvailable;
                    break;
            }
        }

        /// <summary>
        /// Modifies this instance.
        /// </summary>
        public void Modify()
        {
            ErrorText = string.Empty;
            BeginSoftwareActionMsgV1 beginMsg = new BeginSoftwareActionMsgV1
            {
                ComponentId = ComponentId,
                ComponentVersion = Version,
                // The service has no modify job: its install job runs the component's installer
                // again (a modifiable installer offers its changes), fetching the media first when
                // it is gone.
                ActionType = SoftwareTaskTypes.Install,
                NextSoftwareState = SoftwareStates.Installed
            };

            // set state modifying
            State = SoftwareStates.InstallingUpdatesAvailable;

            // send start msg
            _agent.SendMessage(beginMsg);
        }
    }
}
