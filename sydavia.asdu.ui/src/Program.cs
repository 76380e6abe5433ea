/*
 * Starts the WPF application under a single-instance manager set up with a fixed identifier.
 * Arguments the manager delivers are passed to the running App's ProcessCommandLineArgs through
 * the application dispatcher invoker, and delivery failures are shown in a message box.
 */
using System;
using WindowsRecipes.TaskbarSingleInstance;

namespace sydavia.asdu.ui
{
    /// <summary>
    ///     Application Entry Point.
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            SingleInstanceManagerSetup managerSetup = GetSingleInstanceManagerSetup();

            // The using block keeps the manager alive for the whole of app.Run and disposes it
            // when Run returns.
            using (SingleInstanceManager.Initialize(managerSetup))
            {
                var app = new App();
                app.InitializeComponent();

                app.Run();
            }
        }

        private static SingleInstanceManagerSetup GetSingleInstanceManagerSetup()
        {
            // Every launch must use this same identifier. The handler casts Application.Current to
            // App, which holds once the App above has been created.
            return new SingleInstanceManagerSetup(@"{80F15BE1-E5E1-421D-A813-1BC742C369D2}")
            {
                ArgumentsHandler = args => ((App)System.Windows.Application.Current).ProcessCommandLineArgs(args),
                ArgumentsHandlerInvoker = new WindowsRecipes.TaskbarSingleInstance.Wpf.ApplicationDispatcherInvoker(),
                DelivaryFailureNotification = ex => System.Windows.MessageBox.Show(ex.Message, Properties.Resources.ErrorOccurred_txt)
            };
        }
    }
}
