/*
 * Installs a software package: a JSON manifest listing component groups (PackageComponentGroup)
 * whose components the service already knows. InstallPackageAsync marks a package install as
 * running (the main window switches to the package page), asks the service for an update check
 * and waits for the fresh component list, picks the components to install (updates of installed
 * components, and components not installed yet unless they are update-only), then downloads and
 * installs them one after another through the service, reporting each step as a package status.
 * A group none of whose components is on this machine stops the install, unless the group skips
 * that check.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using GalaSoft.MvvmLight;
using MessageHubCommon;
using Newtonsoft.Json;
using sydavia.asdu.common.Enums;
using sydavia.asdu.ui.Properties;

namespace sydavia.asdu.ui.Model
{
    public class PackageInstaller : ObservableObject, IPackageInstaller
    {
        /// <summary>
        /// States of a component of which some version is on this machine.
        /// </summary>
        private static readonly SoftwareStates[] InstalledStates =
        {
            SoftwareStates.Installed, SoftwareStates.UpdatesAvailable, SoftwareStates.DownloadingUpdatesAvailable,
            SoftwareStates.DownloadedUpdatesAvailable, SoftwareStates.InstallingUpdatesAvailable, SoftwareStates.Mounted
        };

        /// <summary>
        /// States in which the service is still working on a component.
        /// </summary>
        private static readonly SoftwareStates[] BusyStates =
        {
            SoftwareStates.PendingDownload, SoftwareStates.PendingInstall, SoftwareStates.Downloading,
            SoftwareStates.DownloadingUpdatesAvailable, SoftwareStates.Installing, SoftwareStates.InstallingUpdatesAvailable
        };

        private readonly ISoftwareProvider _provider;
        private readonly ILogger _log;
        private bool _installingPackage;
        private List<SoftwareModel> _packageComponents = new List<SoftwareModel>();

        public PackageInstaller(ISoftwareProvider provider, Func<string, ILogger> loggerFactory)
        {
            _provider = provider;
            _log = loggerFactory?.Invoke(GetType().Name);
        }

        public bool InstallingPackage
        {
            get => _installingPackage;
            private set => Set(ref _installingPackage, value);
        }

        public IEnumerable<SoftwareModel> PackageComponents => _packageComponents;

        public EventHandler<PackageStatusEventArg> PackageStatusEventHandler { get; set; }

        public EventHandler PackageListUpdatedEventHandler { get; set; }

        /// <summary>
        /// A second package while one is installing is ignored.
        /// </summary>
        public Task InstallPackageAsync(string packageLocation)
        {
            if (InstallingPackage)
            {
                return Task.CompletedTask;
            }

            InstallingPackage = true;
            return Task.Run(() =>
            {
                try
                {
                    InstallPackage(packageLocation);
                }
                finally
                {
                    InstallingPackage = false;
                }
            });
        }

        private void InstallPackage(string packageLocation)
        {
            try
            {
                var groups = ReadManifest(packageLocation);

                Status(Resources.PackageInstaller_InstallPackage_Checking_for_updates_to_your_system, false);
                // A package passed at the app's start finds the provider still connecting: the
                // update check and the component list need the connection.
                SpinWait.SpinUntil(() => _provider.IsAvailable, TimeSpan.FromSeconds(30));
                _provider.CheckForUpdates(true);

                _packageComponents = GetComponentsToInstall(groups);
                PackageListUpdatedEventHandler?.Invoke(this, EventArgs.Empty);

                if (_packageComponents.Count == 0)
                {
                    Status(Resources.SoftwareProvider_InstallPackagedSoftware_PackageDone, false);
                    return;
                }

                Status(Resources.PackageInstaller_InstallPackagedSoftware_We_ve_found_updates___Let_s_get_those_installed_for_you_, false);
                var failed = false;
                foreach (var component in _packageComponents)
                {
                    Status(Resources.SoftwareProvider_InstallPackagedSoftware_PackageUpdateInstall + ": " + component.Title, false);
                    failed |= !Install(component);
                }

                Status(failed ? Resources.SoftwareProvider_InstallPackagedSoftware_PackageInstallFailed : Resources.SoftwareProvider_InstallPackagedSoftware_PackageDone, failed);
            }
            catch (MissingPrerequisiteSoftwareError)
            {
                // The status naming the missing group has been sent already.
            }
            catch (Exception e)
            {
                _log?.Error("Package install of " + packageLocation + " failed: " + e.Message + " " + e.StackTrace);
                Status(Resources.SoftwareProvider_InstallPackagedSoftware_PackageInstallFailed, true);
            }
        }

        /// <summary>
        /// The manifest is a JSON array of component groups.
        /// </summary>
        public static List<PackageComponentGroup> ReadManifest(string packageLocation)
        {
            return JsonConvert.DeserializeObject<List<PackageComponentGroup>>(File.ReadAllText(packageLocation))
                   ?? new List<PackageComponentGroup>();
        }

        private List<SoftwareModel> GetComponentsToInstall(IEnumerable<PackageComponentGroup> groups)
        {
            var software = _provider.GetSoftware().ToList();
            var result = new List<SoftwareModel>();

            foreach (var group in groups)
            {
                var components = group.Components ?? new List<PackageComponent>();
                var installed = components.Where(c => IsInstalled(software, c.ComponentId)).ToList();
                if (installed.Count == 0 && !group.SkipComponentsFoundCheck)
                {
                    Status(string.Format(Resources.PackageInstaller_GetComponentsToInstall_No__0__found_on_this_system__Please_contact_technical_support_for_assistance_, group.GroupName), true);
                    throw new MissingPrerequisiteSoftwareError();
                }

                foreach (var component in components)
                {
                    var versions = software.Where(s => Matches(s, component.ComponentId)).ToList();
                    if (installed.Contains(component))
                    {
                        // An installed component gets its newest available update.
                        result.AddRange(versions.Where(s => s.State == SoftwareStates.UpdatesAvailable || s.State == SoftwareStates.DownloadedUpdatesAvailable)
                            .OrderByDescending(s => s.Version).Take(1));
                    }
                    else if (!component.UpdateOnly)
                    {
                        result.AddRange(versions.Where(s => s.State == SoftwareStates.NotInstalled || s.State == SoftwareStates.Downloaded)
                            .OrderByDescending(s => s.Version).Take(1));
                    }
                }
            }

            return result.Distinct().ToList();
        }

        private static bool Matches(SoftwareModel software, string componentId)
        {
            return Guid.TryParse(componentId, out var id) && software.ComponentId == id;
        }

        private static bool IsInstalled(IEnumerable<SoftwareModel> software, string componentId)
        {
            return software.Any(s => Matches(s, componentId) && InstalledStates.Contains(s.State));
        }

        /// <summary>
        /// Runs the component's next action (download, then install) until it is installed; false
        /// when an action ends with an error or leaves the component where it was.
        /// </summary>
        private bool Install(SoftwareModel component)
        {
            while (component.State != SoftwareStates.Installed)
            {
                var before = component.State;
                component.Execute();
                while (BusyStates.Contains(component.State) && string.IsNullOrEmpty(component.ErrorText))
                {
                    Thread.Sleep(500);
                }

                if (!string.IsNullOrEmpty(component.ErrorText) || component.State == before)
                {
                    _log?.Error("Package component " + component.Title + " " + component.Version + " stopped in state " + component.State + ": " + component.ErrorText);
                    return false;
                }
            }

            return true;
        }

        private void Status(string status, bool isError)
        {
            _log?.Info(status);
            PackageStatusEventHandler?.Invoke(this, new PackageStatusEventArg { Status = status, IsError = isError });
        }
    }
}
