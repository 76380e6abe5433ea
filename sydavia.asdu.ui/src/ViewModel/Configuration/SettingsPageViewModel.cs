using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using sydavia.asdu.common;
using sydavia.asdu.common.Interfaces;
using sydavia.scheduler.common;
using sydavia.common;
using sydavia.asdu.ui.Model;
using MessageHubCommon;
using common = sydavia.asdu.common;
using resources = sydavia.asdu.ui.Properties.Resources;

namespace sydavia.asdu.ui.ViewModel.Configuration
{
    /// <summary>
    /// Settings Page View Model
    /// </summary>
    public class SettingsPageViewModel : ViewModelBase
    {
        /// <summary>
        /// Only used to list the titles of software that can run unattended.
        /// </summary>
        readonly ISoftwareProvider _softwareProvider;


        /// <summary>
        /// Command to open the download folder
        /// </summary>
        public ICommand OpenDownloadsFolderCommand { get; }

        /// <summary>
        /// Command to change the downloads folder
        /// </summary>
        public ICommand ChangeDownloadsFolderCommand { get; }

        /// <summary>
        /// Every setting on this page reads and writes this service's configuration objects
        /// directly; no copy is kept here.
        /// </summary>
        private readonly ISchedulerConfigurationService _configurationService;
        private readonly ILogger _log;

        /// <summary>
        /// Constructor
        /// </summary>
        public SettingsPageViewModel(ISchedulerConfigurationService configurationService,
            ISoftwareProvider softwareProvider,
            Func<string, ILogger> loggerFactory)
        {
            _configurationService = configurationService;
            // The handler is never removed, so the service holds a reference to this view model.
            configurationService.UpdatesReadHandler += UpdatesReadHandler;
            _softwareProvider = softwareProvider;
            // With no logger factory, _log stays null and errors are not logged.
            _log = loggerFactory?.Invoke(GetType().Name);

            OpenDownloadsFolderCommand = new RelayCommand(ExecuteOpenDownloadsFolder);
            ChangeDownloadsFolderCommand = new RelayCommand(ExecuteChangeDownloadsFolder);
        }

        private void ExecuteChangeDownloadsFolder()
        {
        }

        private void ExecuteOpenDownloadsFolder()
        {
            // The folder is created first so that Process.Start has an existing folder to open.
            if (!Directory.Exists(DownloadLocation))
            {
                try
                {
                    Directory.CreateDirectory(DownloadLocation);
                }
                catch (Exception e)
                {
                    _log?.Error("Error creating download location " + DownloadLocation + " - " + e.Message + " " + e.StackTrace);
                    MessageBox.Show(resources.SettingsPageViewModel_ExecuteOpenDownloadsFolder_Error_creating_download_location,
                        resources.SettingsPageViewModel_ExecuteOpenDownloadsFolder_Configuration_Error,
                        MessageBoxButton.OK,
                        MessageBoxImage.Error);
                    // The method stops here so the folder is not opened after a failed create.
                    return;
                }
            }

            // With a folder path, Windows opens the folder in a file browser.
            Process.Start(DownloadLocation);
        }

        private void UpdatesReadHandler(object sender, EventArgs eventArgs)
        {
            // A null property name tells bindings that every property has changed, so they all
            // refresh after the configuration is read.
            RaisePropertyChanged((string)null);
        }

        /// <summary>
        /// Is the auto update check allowed
        /// </summary>
        public bool AutoUpdateCheck
        {
            get { return _configurationService.UpdateCheckConfiguration.AutoExecute; }
            set
            {
                _configurationService.UpdateCheckConfiguration.AutoExecute = value;
                // Turning update checks off also turns automatic download off. Turning them on
                // leaves automatic download as it was.
                if (!value)
                {
                    // if there was no update check set automatic download to false also
                    AutoDownload = false;
                }

                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Is the auto install allowed
        /// </summary>
        public bool AutoInstallCheck
        {
            get { return _configurationService.UnattendedInstallSchedulerConfiguration.AutoExecute; }
            set
            {
                _configurationService.UnattendedInstallSchedulerConfiguration.AutoExecute = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Show all product lines
        /// </summary>
        public bool ShowAllProductLines
        {
            get { return _configurationService.InstallCheckConfiguration.ShowAllProductLines; }
            set { _configurationService.InstallCheckConfiguration.ShowAllProductLines = value; }
        }

        /// <summary>
        /// Gets or sets the time when the scheduler should check for updates
        /// </summary>
        public DateTime UpdateTime
        {
            // Only the time of day is stored; it is shown against today's date. For example, a
            // StartTime of 02:30 shows as today at 02:30.
            get => DateTime.Now.Date.Add(_configurationService.UpdateCheckConfiguration.StartTime);
            // The date part of the value is dropped; only TimeOfDay is kept.
            set => _configurationService.UpdateCheckConfiguration.StartTime = value.TimeOfDay;
        }



        /// <summary>
        /// The time of day that the unattended install should start.  Set to NULL to disable for the day
        /// </summary>
        public DateTime? MondayTime
        {
            get
            {
                var date = DateTime.Now.Date;
                var time = _configurationService.UnattendedInstallSchedulerConfiguration.Monday;
                // A null stored time means no unattended install on that day and shows as an empty
                // value. The other weekday properties follow the same rule.
                return time == null ? (DateTime?)null : date.Add(time.GetValueOrDefault());
            }
            // Null clears the day; otherwise only the time of day is kept.
            set => _configurationService.UnattendedInstallSchedulerConfiguration.Monday = value == null ? (TimeSpan?)null : value.GetValueOrDefault().TimeOfDay;
        }

        /// <summary>
        /// The time of day that the unattended install should start.  Set to NULL to disable for the day
        /// </summary>
        public DateTime? TuesdayTime
        {
            get
            {
                var date = DateTime.Now.Date;
                var time = _configurationService.UnattendedInstallSchedulerConfiguration.Tuesday;
                return time == null ? (DateTime?)null : date.Add(time.GetValueOrDefault());
            }
            set => _configurationService.UnattendedInstallSchedulerConfiguration.Tuesday = value == null ? (TimeSpan?)null : value.GetValueOrDefault().TimeOfDay;
        }

        /// <summary>
        /// The time of day that the unattended install should start.  Set to NULL to disable for the day
        /// </summary>
        public DateTime? WednesdayTime
        {
            get
            {
                var date = DateTime.Now.Date;
                var time = _configurationService.UnattendedInstallSchedulerConfiguration.Wednesday;
                return time == null ? (DateTime?)null : date.Add(time.GetValueOrDefault());
            }
            set => _configurationService.UnattendedInstallSchedulerConfiguration.Wednesday = value == null ? (TimeSpan?)null : value.GetValueOrDefault().TimeOfDay;
        }

        /// <summary>
        /// The time of day that the unattended install should start.  Set to NULL to disable for the day
        /// </summary>
        public DateTime? ThursdayTime
        {
            get
            {
                var date = DateTime.Now.Date;
                var time = _configurationService.UnattendedInstallSchedulerConfiguration.Thursday;
                return time == null ? (DateTime?)null : date.Add(time.GetValueOrDefault());
            }
            set => _configurationService.UnattendedInstallSchedulerConfiguration.Thursday = value == null ? (TimeSpan?)null : value.GetValueOrDefault().TimeOfDay;
        }

        /// <summary>
        /// The time of day that the unattended install should start.  Set to NULL to disable for the day
        /// </summary>
        public DateTime? FridayTime
        {
            get
            {
                var date = DateTime.Now.Date;
                var time = _configurationService.UnattendedInstallSchedulerConfiguration.Friday;
                return time == null ? (DateTime?)null : date.Add(time.GetValueOrDefault());
            }
            set => _configurationService.UnattendedInstallSchedulerConfiguration.Friday = value == null ? (TimeSpan?)null : value.GetValueOrDefault().TimeOfDay;
        }

        /// <summary>
        /// The time of day that the unattended install should start.  Set to NULL to disable for the day
        /// </summary>
        public DateTime? SaturdayTime
        {
            get
            {
                var date = DateTime.Now.Date;
                var time = _configurationService.UnattendedInstallSchedulerConfiguration.Saturday;
                return time == null ? (DateTime?)null : date.Add(time.GetValueOrDefault());
            }
            set => _configurationService.UnattendedInstallSchedulerConfiguration.Saturday = value == null ? (TimeSpan?)null : value.GetValueOrDefault().TimeOfDay;
        }

        /// <summary>
        /// The time of day that the unattended install should start.  Set to NULL to disable for the day
        /// </summary>
        public DateTime? SundayTime
        {
            get
            {
                var date = DateTime.Now.Date;
                var time = _configurationService.UnattendedInstallSchedulerConfiguration.Sunday;
                return time == null ? (DateTime?)null : date.Add(time.GetValueOrDefault());
            }
            set => _configurationService.UnattendedInstallSchedulerConfiguration.Sunday = value == null ? (TimeSpan?)null : value.GetValueOrDefault().TimeOfDay;
        }

        /// <summary>
        /// A list of the products that can run unattended installs.
        /// </summary>
        public List<string> InstallsThatCanRunUnattended => 
            _softwareProvider.GetSoftware().Where(s => s.CanRunUnattended).Select(s=>s.Title).ToList();

        /// <summary>
        /// Is the automatic download allowed
        /// </summary>
        public bool AutoDownload
        {
            get { return _configurationService.DownloadConfiguration.AutoExecute; }
            set
            {
                _configurationService.DownloadConfiguration.AutoExecute = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Location to Download Update Files
        /// </summary>
        public string DownloadLocation
        {
            get
            {
                // No RaisePropertyChanged is raised for ShowAllProductLines or UpdateTime; those
                // refresh only on the read-handler refresh.
                return _configurationService.DownloadConfiguration.DownloadLocation;
            }
            set
            {
                _configurationService.DownloadConfiguration.DownloadLocation = value;
                RaisePropertyChanged();
            }
        }
    }
}
