/*
 * Backs the tray icon's menu. It can bring up the main window, open the settings view inside it,
 * show a single About window on its own UI thread, and quit the application. The update-check
 * command is taken from MainViewModel, so both menus run the same check.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using sydavia.asdu.ui.Model;
using sydavia.asdu.ui.View;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;

namespace sydavia.asdu.ui.ViewModel
{
  public class NotifyViewModel : ViewModelBase
  {
    private readonly MainViewModel _mainViewModel;
    private readonly IOnUiThread _onUiThread;
    private volatile bool _aboutRunning;

    public ICommand ExitApplicationCommand { get; }
    public ICommand OpenCommand { get; }
    public ICommand AboutBoxCommand { get; }
    public ICommand SettingsCommand { get; }
    public ICommand CheckForUpdatesCommand { get; }

    public NotifyViewModel(MainViewModel mainViewModel, IOnUiThread onUiThread)
    {
      _mainViewModel = mainViewModel;
      _onUiThread = onUiThread;
      ExitApplicationCommand = new RelayCommand(Exit);
      OpenCommand = new RelayCommand(Open);
      AboutBoxCommand = new RelayCommand(OpenAbout);
      SettingsCommand = new RelayCommand(OpenSettings);
      CheckForUpdatesCommand = _mainViewModel.CheckForUpdatesCommand;
    }

    private void Open()
    {
      // These are two separate runs on the UI thread: the window must exist as
      // Application.Current.MainWindow before it can be shown and activated.
      _onUiThread.Run(CreateMainWindow);
      _onUiThread.Run(ShowAndActivateMainWindow);
    }

    private void ShowAndActivateMainWindow()
    {
      Application.Current.MainWindow?.Show();
      Application.Current.MainWindow?.Activate();
    }

    private void OpenAbout()
    {
      // The flag allows one About window at a time and is cleared only when that window closes.
      if (_aboutRunning)
      {
        return;
      }
      _aboutRunning = true;
      var aboutThread = new System.Threading.Thread(() =>
      {
        // The new thread needs its own dispatcher and synchronization context, because a WPF
        // window runs on the thread that created it.
        System.Threading.SynchronizationContext.SetSynchronizationContext(
            new DispatcherSynchronizationContext(Dispatcher.CurrentDispatcher));
        var window = new AboutWindow();
        window.Closed += (s, e) =>
        {
          // Stops this thread's message loop, so Dispatcher.Run returns and the thread ends.
          Dispatcher.CurrentDispatcher.BeginInvokeShutdown(DispatcherPriority.Background);
          _aboutRunning = false;
        };
        window.Show();
        Dispatcher.Run();
      });
      // WPF windows require a single-threaded apartment; as a background thread, it will not keep
      // the process alive at exit.
      aboutThread.SetApartmentState(System.Threading.ApartmentState.STA);
      aboutThread.IsBackground = true;
      aboutThread.Start();
    }

    private void OpenSettings()
    {
      // The main window is opened first, so the settings view has somewhere to show. The switch
      // is queued below the window's loading, which shows the software page first.
      Open();
      Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new System.Action(() =>
      {
        // The == true comparison also covers a null command.
        if (_mainViewModel.SettingsCommand?.CanExecute(null) == true)
        {
          _mainViewModel.SettingsCommand?.Execute(null);
        }
      }));
    }

    private void CreateMainWindow()
    {
      // An existing main window is reused, so opening the window repeatedly does not create a
      // second one.
      if (!(Application.Current.MainWindow is MainWindow))
      {
        Application.Current.MainWindow = new MainWindow();
      }
    }

    private void Exit()
    {
      Application.Current.Shutdown();
    }
  }
}
