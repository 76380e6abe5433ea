/*
 * Installs one component version. It reads the installer file location, the ordered install
 * commands and the installation signatures from a product matrix reader, then checks the installer
 * file's digital signature. Each command is run elevated and waited for, and finally the method
 * reports whether all signatures now say installed. The reader is disposed before any file is
 * touched, so the command runs rely only on the copied arrays.
 */
using System;
using System.IO;
using System.Linq;
using System.Diagnostics;
using System.Threading;
using sydavia.asdu.common.Interfaces;
using sydavia.cloud.common;
using sydavia.asdu.db.productmatrix.model;
using sydavia.asdu.installation.InstallationSignatureRunners;
using MoreLinq;

namespace sydavia.asdu.installation
{
    /// <summary>
    /// Installer installs software on this system
    /// </summary>
    public class Installer : IInstaller
    {
        private readonly IFileValidation _validationTools;
        private readonly string _installerBaseDirectory;
        /// <summary>
        /// A new reader is created for every Install call and disposed once the data has been read.
        /// </summary>
        private readonly Func<IProductMatrixReader> _readerFactory;

        public Installer(ISchedulerConfigurationService config, IFileValidation validationTools, Func<IProductMatrixReader> readerFactory)
        {
            _validationTools = validationTools;
            _installerBaseDirectory = config.DownloadConfiguration.DownloadLocation;
            _readerFactory = readerFactory;
        }

        /// <summary>
        /// Install the executable.
        /// </summary>
        /// <param name="componentId">Id of the component to install</param>
        public bool Install(string componentId, string componentVersion, bool preferUnattendedMode)
        {
            string location;
            InstallCommand[] commands;
            InstallationSignature[] signatures;
            using (var reader = this._readerFactory())
            {
                location = reader.GetFileLocation(componentId, componentVersion);
                // Commands run in ascending ExecutionOrder.
                commands = reader.GetInstallCommands(componentId, componentVersion).OrderBy(i => i.ExecutionOrder).ToArray();
                signatures = reader.GetInstallationSignatures(componentId, componentVersion).ToArray();
            }

            var installerFile = new FileInfo(Path.Combine(this._installerBaseDirectory, location));
            // Throws before any command runs if the certificate or Authenticode check fails.
            this.ValidateFileIntegrity(installerFile);
            foreach (var command in commands)
            {
                RunCommand(command, installerFile.Directory, preferUnattendedMode);
            }

            // Returns true when every signature reports installed, including when there are none;
            // exit codes of the commands are not consulted, and runner exceptions propagate to the
            // caller.
            return signatures.All(i => SignatureRunnerFactory.GetRunner(i).IsInstalled());
        }

        private static void RunCommand(InstallCommand command, DirectoryInfo directory, bool preferUnattendedMode)
        {
            // Only run commands start a process; other command types are skipped.
            if (!(command is InstallCommandRun runcmd))
            {
                return;
            }

            using Process installProcess = new Process() { StartInfo = { UseShellExecute = true, Verb = "runas" } };
            // The silent arguments are used only when unattended mode is preferred and a silent
            // form exists; otherwise the interactive command line is passed.
            installProcess.StartInfo.Arguments = preferUnattendedMode && !string.IsNullOrWhiteSpace(runcmd.CommandSilent) ? runcmd.CommandSilent : runcmd.Command;
            // An installer file without a directory leaves the working directory empty.
            installProcess.StartInfo.WorkingDirectory = directory?.FullName ?? "";
            // A file in the working directory is named with it (shell execute finds it there on
            // Windows, Mono does not); any other file, such as msiexec, is started as given.
            var fileInFolder = Path.Combine(installProcess.StartInfo.WorkingDirectory, command.File);
            installProcess.StartInfo.FileName = File.Exists(fileInFolder) ? fileInFolder : command.File;
            installProcess.EnableRaisingEvents = true;
            installProcess.Start();
            // Blocks the caller, checking once per second, until the installer exits, so commands
            // never overlap.
            while (!installProcess.HasExited)
            {
                Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// verify file is properly sign
        /// </summary>
        private void ValidateFileIntegrity(FileInfo installerFile)
        {
            // Both the certificate check and the Authenticode check must pass.
            if (
                !_validationTools.IsCertificateValid(new[] { installerFile.FullName }) ||
                !_validationTools.IsAuthenticodeValid(installerFile.FullName))
            {
                throw new Exception("Installer file failed digital signature check: " + installerFile.FullName);
            }
        }
    }
}
