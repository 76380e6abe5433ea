/*
 * Works out which software components from the product matrix are installed, missing or updatable
 * on this machine, and returns them as one list of software component records.
 * GetSoftwareComponents fills three sets by running each installation signature through
 * SignatureRunnerFactory and pulls in missing dependencies. It then drops unreleased missing
 * items, optionally keeps only the highest version per component id, and moves missing items that
 * share an id with an installed one into the updates set. The three sets are shared instance
 * state: they are rebuilt at the start of every call and emptied before it returns, so two calls
 * on one instance at the same time would mix their contents.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using sydavia.asdu.common;
using sydavia.asdu.common.Enums;
using sydavia.asdu.common.Interfaces;
using sydavia.asdu.contract;
using sydavia.asdu.db.productmatrix.model;
using sydavia.asdu.installation.InstallationSignatureRunners;
using MoreLinq;

namespace sydavia.asdu.installation
{
    /// <summary>
    /// Check installation signatures and check if installation is required
    /// </summary>
    public class InstallChecker : IInstallChecker
    {
        /// <summary>
        /// Supplies the ShowAllProductLines and ShowPreReleases switches read during each check.
        /// </summary>
        private readonly InstallCheckConfiguration _installCheckConfig;
        /// <summary>
        /// Download folder; a component whose Location exists as a file under it is reported as
        /// downloaded.
        /// </summary>
        private readonly string _installerBaseDirectory;

        /// <summary>
        ///     Setting the install check configuration and the download location from the config
        /// </summary>
        /// <param name="dsmConfig">Expecting a valid dsm config</param>
        public InstallChecker(ISchedulerConfigurationService dsmConfig)
        {
            _installCheckConfig = dsmConfig.InstallCheckConfiguration;
            _installerBaseDirectory = dsmConfig.DownloadConfiguration.DownloadLocation;
        }

        /// <summary>
        /// Filled only while GetSoftwareComponents runs and cleared before it returns, so outside a
        /// call the set is empty, or null before the first call.
        /// </summary>
        public HashSet<ComponentVersion> InstalledComponents { get; protected set; }
        /// <summary>
        /// Missing component versions, including missing dependencies; entries that share an id
        /// with an installed component are moved out by PopulateUpdates.
        /// </summary>
        public HashSet<ComponentVersion> NotInstalledComponents { get; protected set; }
        /// <summary>
        /// Missing versions that are newer than an installed version with the same component id.
        /// </summary>
        public HashSet<ComponentVersion> ComponentUpdates { get; protected set; }

        /// <summary>
        ///     Normalize the software components
        /// </summary>
        public IEnumerable<ISoftwareComponent> GetLatestSoftwareComponents(IProductMatrixReader reader)
        {
            // Keeps only the highest version per component id in the installed and missing sets
            // before updates are worked out.
            return GetSoftwareComponents(reader);
        }

        /// <summary>
        ///     Get all software components without normalizing them to the latest version
        /// </summary>
        public IEnumerable<ISoftwareComponent> GetAllSoftwareComponents(IProductMatrixReader reader)
        {
            // Without normalizing, every installed version of a component is returned, and each
            // missing version is compared against each installed one.
            return GetSoftwareComponents(reader, false);
        }

        /// <summary>
        /// Signature runners are executed for each system definition and component, so an exception
        /// from a runner, such as InstallationSignatureException, leaves this method with the sets
        /// still holding their partial contents.
        /// </summary>
        private IEnumerable<ISoftwareComponent> GetSoftwareComponents(IProductMatrixReader productMatrixReader, bool normalizeToLatest = true)
        {
            InstalledComponents = new HashSet<ComponentVersion>(new ComponentVersion.EqualityComparer());
            NotInstalledComponents = new HashSet<ComponentVersion>(new ComponentVersion.EqualityComparer());
            ComponentUpdates = new HashSet<ComponentVersion>(new ComponentVersion.EqualityComparer());

            foreach (var systemDefinition in productMatrixReader.GetSystemDefinitions())
            {
                // A system definition is only examined when at least one of its signatures reports
                // installed; one with no signatures is skipped.
                if (systemDefinition.InstallationSignatures.Any(i => SignatureRunnerFactory.GetRunner(i).IsInstalled()))
                {
                    foreach (var component in systemDefinition.ComponentVersions)
                    {
                        // check if at least one installationsignature does not exist, 
                        // check if product live is installed 
                        // and add what is missing
                        // if not all installationsignatures are fine then skip the component
                        if (component.InstallationSignatures.Any(i => !SignatureRunnerFactory.GetRunner(i).IsInstalled()))
                        {
                            // With ShowAllProductLines off, a missing component is only offered
                            // when some product it belongs to has an installed primary component;
                            // dependencies added below skip that test.
                            if (_installCheckConfig.ShowAllProductLines || IsProductLineInstalled(component))
                            {
                                NotInstalledComponents.Add(component);
                                // Only the direct dependencies are looked up; the dependencies of
                                // those dependencies are not followed.
                                ProcessRequiredComponents(productMatrixReader, component.ComponentDependencies);
                            }
                        }
                        else
                        {
                            // A component with no installation signatures lands here, since Any
                            // over an empty list is false.
                            InstalledComponents.Add(component);
                        }
                    }
                }
            }

            // Runs before normalizing so that a pre-release cannot be picked as the highest
            // version and then removed, which would leave no missing version of that component at
            // all; installed pre-releases are kept.
            this.RemoveNonReleasedItems(NotInstalledComponents);
            if (normalizeToLatest)
            {
                NormalizeToLatestVersion(NotInstalledComponents);
                NormalizeToLatestVersion(InstalledComponents);
            }

            // Runs after normalizing, so with normalizing on, the latest missing version is
            // compared with the latest installed one.
            this.PopulateUpdates();
            // Each result item triggers a fresh reader lookup in CanRunUnattended; State is
            // Downloaded when Location is set and that file exists in the download folder.
            List<ISoftwareComponent> result = NotInstalledComponents
                .Select(sc => new SoftwareComponent
                {
                    Description = sc.Description,
                    Type = sc.ComponentDefinition.Type,
                    ComponentId = sc.Component_Id,
                    Title = sc.ComponentDefinition.Name,
                    Version = sc.Version,
                    FindOutMore = sc.FindOutMore,
                    ReleaseNotes = sc.ReleaseNotes,
                    Company = sc.ComponentDefinition.Company,
                    State = sc.Location != null && File.Exists(Path.Combine(_installerBaseDirectory, sc.Location)) ? SoftwareStates.Downloaded : SoftwareStates.NotInstalled,
                    FileName = sc.Location,
                    Modifiable = sc.ModifiableInstall,
                    CanRunUnattended = CanRunUnattended(productMatrixReader, sc.Component_Id, sc.Version),
                    UpdatesVersion = sc.UpdatesVersion
                }).ToList<ISoftwareComponent>();
            // Updates get the same mapping, but their state says an update is available, either
            // already downloaded or not.
            result.AddRange(
                ComponentUpdates
                    .Select(sc => new SoftwareComponent
                    {
                        Description = sc.Description,
                        Type = sc.ComponentDefinition.Type,
                        ComponentId = sc.Component_Id,
                        Title = sc.ComponentDefinition.Name,
                        Version = sc.Version,
                        FindOutMore = sc.FindOutMore,
                        ReleaseNotes = sc.ReleaseNotes,
                        Company = sc.ComponentDefinition.Company,
                        State = sc.Location != null && File.Exists(Path.Combine(_installerBaseDirectory, sc.Location)) ? SoftwareStates.DownloadedUpdatesAvailable : SoftwareStates.UpdatesAvailable,
                        FileName = sc.Location,
                        Modifiable = sc.ModifiableInstall,
                        CanRunUnattended = CanRunUnattended(productMatrixReader, sc.Component_Id, sc.Version),
                        UpdatesVersion = sc.UpdatesVersion
                    })
                    .ToList<ISoftwareComponent>());
            // Installed components that have an update are left out, so each component id appears
            // either as an update or as installed (with every installed version when not normalized).
            result.AddRange(
                InstalledComponents.Where(i => ComponentUpdates.All(u => u.Component_Id != i.Component_Id))
                    .Select(sc => new SoftwareComponent
                    {
                        Description = sc.Description,
                        Type = sc.ComponentDefinition.Type,
                        ComponentId = sc.Component_Id,
                        Title = sc.ComponentDefinition.Name,
                        Version = sc.Version,
                        FindOutMore = sc.FindOutMore,
                        ReleaseNotes = sc.ReleaseNotes,
                        Company = sc.ComponentDefinition.Company,
                        State = SoftwareStates.Installed,
                        FileName = sc.Location,
                        Modifiable = sc.ModifiableInstall,
                        CanRunUnattended = CanRunUnattended(productMatrixReader, sc.Component_Id, sc.Version),
                        UpdatesVersion = sc.UpdatesVersion
                    })
                    .ToList<ISoftwareComponent>()
            );

            // Emptying the sets here means the public properties carry nothing after the call; the
            // returned list is the only result.
            InstalledComponents.Clear();
            NotInstalledComponents.Clear();
            ComponentUpdates.Clear();
            return result;
        }

        /// <summary>
        /// True only if the component has at least one run command and every run command has a
        /// silent form; e.g. two run commands with silent forms give true, one without a silent
        /// form gives false, and only non-run commands give false.
        /// </summary>
        private static bool CanRunUnattended(IProductMatrixReader reader, Guid id, string version)
        {
            ComponentVersion componentVersion = reader.SelectComponentVersion(id, version);
            int runCommands = 0;
            foreach (InstallCommand installCommand in componentVersion.InstallCommands)
            {
                InstallCommandRun installCommandRun = installCommand as InstallCommandRun;
                if (installCommandRun != null)
                {
                    if (string.IsNullOrWhiteSpace(installCommandRun.CommandSilent))
                        return false;
                    ++runCommands;
                }
            }
            return runCommands > 0;
        }

        /// <summary>
        /// True when any product the component belongs to has a primary component with any version
        /// for which at least one signature reports installed.
        /// </summary>
        private static bool IsProductLineInstalled(ComponentVersion component)
        {
            return component.Products.Any(p => p.PrimaryComponent.ComponentVersions.Any(cv => cv.InstallationSignatures.Any(i => SignatureRunnerFactory.GetRunner(i).IsInstalled())));
        }

        /// <summary>
        /// Compares each installed item with each missing item of the same id; e.g. installed 2.0
        /// against missing 2.1 makes 2.1 an update with UpdatesVersion "2.0", while missing 1.5 is
        /// simply dropped. Every matched missing item is removed, newer or not.
        /// </summary>
        private void PopulateUpdates()
        {
            // Removals are collected first because changing NotInstalledComponents while it is
            // being enumerated would throw.
            var removeList = new List<ComponentVersion>();
            foreach (var item in InstalledComponents)
            {
                foreach (var toinstall in NotInstalledComponents)
                {
                    if (toinstall.Component_Id != item.Component_Id) continue;

                    if (toinstall.VersionInfo > item.VersionInfo)
                    {
                        toinstall.UpdatesVersion = item.VersionInfo.ToString();
                        this.ComponentUpdates.Add(toinstall);
                    }

                    removeList.Add(toinstall);
                }
            }

            foreach (var item in removeList)
            {
                NotInstalledComponents.Remove(item);
            }
        }

        /// <summary>
        /// Max Version of a component will only be installed
        /// </summary>
        private static void NormalizeToLatestVersion(HashSet<ComponentVersion> complist)
        {
            // Groups of one id with several versions are materialized first, removed as a whole
            // and replaced by a single entry; e.g. 1.0, 1.2 and 1.1 leave only 1.2. When several
            // entries share the highest VersionInfo, First keeps one of them.
            List<IGrouping<Guid, ComponentVersion>> duplicateGroups = complist.GroupBy(i => i.Component_Id).Where(g => g.Count() > 1).ToList();
            complist.ExceptWith(duplicateGroups.SelectMany(i => i));
            foreach (var comp in duplicateGroups)
            {
                complist.Add(comp.MaxBy(i => i.VersionInfo).First());
            }
        }

        private void RemoveNonReleasedItems(HashSet<ComponentVersion> complist)
        {
            // With ShowPreReleases on, unreleased items stay in the set.
            if (this._installCheckConfig.ShowPreReleases)
            {
                return;
            }

            // Only items whose ReleaseStatus is Released survive; the list is built before
            // ExceptWith so the set is not changed while it is being read.
            var preStableItems = complist.Where(ni => ni.ReleaseStatus != ReleaseStatusEnum.Released).ToList();
            complist.ExceptWith(preStableItems);
        }

        /// <summary>
        /// Adds a dependency only if the reader finds the version and at least one of its
        /// signatures reports not installed; null dependencies and versions the reader does not
        /// return are skipped.
        /// </summary>
        private void ProcessRequiredComponents(IProductMatrixReader reader, ICollection<ComponentDependency> requiredComponents)
        {
            foreach (var item in requiredComponents)
            {
                var requiredComponent = GetComponentDependency(reader, item);

                if (requiredComponent != null)
                {
                    if (requiredComponent.InstallationSignatures.Any(i => !SignatureRunnerFactory.GetRunner(i).IsInstalled()))
                    {
                        NotInstalledComponents.Add(requiredComponent);
                    }
                }
            }
        }

        private static ComponentVersion GetComponentDependency(IProductMatrixReader reader, ComponentDependency dependency)
        {
            if (dependency == null)
            {
                return null;
            }

            // The dependency resolves to the version named by MinVersion, looked up the same way
            // as any other component version.
            return reader.SelectComponentVersion(dependency.ComponentId, dependency.MinVersion);
        }
    }
}
