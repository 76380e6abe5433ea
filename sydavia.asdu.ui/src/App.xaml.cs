/*
 * The tray application. It runs with no window open until the tray icon opens one and ends only on
 * Exit. At start it creates the tray icon from its resources (building, through the Locator, the
 * view models and the SoftwareProvider that connects to the hub), routes toast activations to the
 * notification services, and takes its command-line arguments; a later start's arguments arrive
 * through ProcessCommandLineArgs as well.
 */
using System.IO;
using System.Linq;
using System.Windows;
using H.NotifyIcon;
using Microsoft.Toolkit.Uwp.Notifications;
using sydavia.asdu.ui.ViewModel;

namespace sydavia.asdu.ui
{
    public partial class App : Application
    {
        private TaskbarIcon _notifyIcon;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // Read before the view models are built: debug mode adds the toast test page.
            ProcessDebugArgument(e.Args);

            ToastNotificationManagerCompat.OnActivated += OnToastActivated;

            _notifyIcon = (TaskbarIcon)FindResource("NotifyIcon");
            _notifyIcon.ForceCreate(false);

            ProcessCommandLineArgs(e.Args);
        }

        protected override void OnExit(ExitEventArgs e)
        {
            ViewModelLocator.Cleanup();
            _notifyIcon?.Dispose();
            base.OnExit(e);
        }

        /// <summary>
        /// "/debug" turns debug mode on; an existing file is a package manifest to install. Other
        /// arguments (the service starts the app with an empty one and its root folder) are
        /// ignored.
        /// </summary>
        public void ProcessCommandLineArgs(string[] args)
        {
            ProcessDebugArgument(args);

            var package = args?.FirstOrDefault(File.Exists);
            if (package != null)
            {
                new ViewModelLocator().PackageInstaller.InstallPackageAsync(package);
            }
        }

        private static void ProcessDebugArgument(string[] args)
        {
            if (args != null && args.Any(a => a.Equals("/debug", System.StringComparison.OrdinalIgnoreCase)))
            {
                ViewModelLocator.IsDebugMode = true;
            }
        }

        private static void OnToastActivated(ToastNotificationActivatedEventArgsCompat e)
        {
            var args = ToastArguments.Parse(e.Argument);
            foreach (var service in new ViewModelLocator().NotificationServices)
            {
                service.AppNotificationResponse(args);
            }
        }
    }
}
