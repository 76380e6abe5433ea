/*
 * Launches the tray UI when the configuration allows it and no process of that name is running.
 * The UI is started through shellexecuteutility.exe with the runas verb, and both executables are
 * looked up in the parent of the current working directory. A missing executable is logged and the
 * launch skipped, without an exception.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using sydavia.asdu.common.Interfaces;
using sydavia.cloud.common;
using MessageHubCommon;

namespace sydavia.scheduler.servicehost
{
    public class ShellExecuteUtilityHelper : IShellHelper
    {
        /// <summary>
        /// Parent of the current working directory, falling back to that directory itself when it
        /// has no parent, such as at a drive root.
        /// </summary>
        private static string RootDirectory => Directory.GetParent(Directory.GetCurrentDirectory())?.FullName ?? Directory.GetCurrentDirectory();

        private readonly ISchedulerConfigurationService _configurationService;

        private readonly ILogger _logger = new Logger("ShellExecuteUtilityHelper");

        public ShellExecuteUtilityHelper(ISchedulerConfigurationService configurationService)
        {
            _configurationService = configurationService;
        }

        public void StartSysTrayApplication()
        {
            if (!_configurationService.LaunchTrayApplicationOnStart)
            {
                return;
            }

            // Process names omit the ".exe" extension, so this matches the running UI executable.
            if (Process.GetProcessesByName("sydavia.asdu.ui").FirstOrDefault() != null)
            {
                return;
            }

            var exeLocation = Path.Combine(RootDirectory, "sydavia.asdu.ui.exe");

            if (!File.Exists(exeLocation))
            {
                _logger.Error(exeLocation + " not found in " + RootDirectory + ". SysTray not started.");
                return;
            }

            // Arguments are the quoted UI path, an empty quoted argument and the quoted root
            // directory; disposing releases only the process handle, not the launched program.
            InvokeShellExecuteUtility("\"" + exeLocation + "\" \"\" \"" + RootDirectory + "\"")?.Dispose();
        }

        private Process InvokeShellExecuteUtility(string args)
        {
            if (!File.Exists(Path.Combine(RootDirectory, "shellexecuteutility.exe")))
            {
                _logger.Error("shellexecuteutility.exe not found in " + RootDirectory + ".  Operation Aborted: " + args);
                return null;
            }

            var startInformation = new ProcessStartInfo
            {
                UseShellExecute = true,
                Verb = "runas",
                Arguments = args,
                WorkingDirectory = RootDirectory,
                FileName = "shellexecuteutility.exe"
            };

            var shellExecute = new Process {StartInfo = startInformation};

            try
            {
                _logger.Info("Invoking with " + args + "...");

                shellExecute.Start();

                _logger.Info("Invoked Succeeded.");
            }
            catch (System.Exception e)
            {
                _logger.Error("ShellExecute: " + e.Message + "\r\n" + e.StackTrace);
            }

            // Returned even when Start threw, so callers may receive a Process that never started.
            return shellExecute;
        }
    }

}
