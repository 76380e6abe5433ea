/*
 * Describes an installer that installs a package asynchronously from a location, exposes the
 * package components and an installing flag, and reports status and list changes through settable
 * handlers.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.ComponentModel;

namespace sydavia.asdu.ui.Model
{
    public interface IPackageInstaller : INotifyPropertyChanged
    {
        bool InstallingPackage { get; }
        Task InstallPackageAsync(string packageLocation);
        IEnumerable<SoftwareModel> PackageComponents { get; }

        EventHandler<PackageStatusEventArg> PackageStatusEventHandler { get; set; }

        EventHandler PackageListUpdatedEventHandler { get; set; }
    }
}
