/*
 * Satisfies IPackageInstaller with inert members: the get-only properties keep their defaults,
 * false and null, and nothing here invokes the event or handler hooks.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using sydavia.asdu.ui.Model;

namespace sydavia.asdu.ui.Design
{
   public class DesignPackageInstaller : IPackageInstaller
    {
        public bool InstallingPackage { get; }

        public Task InstallPackageAsync(string packageLocation)
        {
            // Returns null rather than a Task, so no install work is started.
            return null;
        }

        public IEnumerable<SoftwareModel> PackageComponents { get; }

        public EventHandler<PackageStatusEventArg> PackageStatusEventHandler { get; set; }
        public EventHandler PackageListUpdatedEventHandler { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
