/*
 * Read-only queries over the product matrix model: install commands, file locations, names,
 * installation signatures and system definitions for a component version. Because the reader is
 * IDisposable, callers should dispose it when they are finished, for example with a using block.
 */
using System;
using System.Collections.Generic;
using sydavia.asdu.db.productmatrix.model;

namespace sydavia.asdu.common.Interfaces
{
    public interface IProductMatrixReader : IDisposable
    {
        /// <summary>
        /// Three lookups come in pairs that take the component id either as a string or as a Guid,
        /// always with a version string.
        /// </summary>
        ICollection<InstallCommand> GetInstallCommands(string componentId, string version);
        ICollection<InstallCommand> GetInstallCommands(Guid componentId, string version);
        string GetFileLocation(string componentId, string version);
        string GetFileLocation(Guid componentId, string version);
        string GetComponentName(string componentId, string version);
        string GetComponentName(Guid componentId, string version);
        ICollection<InstallationSignature> GetInstallationSignatures(string componentId, string componentVersion);
        /// <summary>
        /// Unlike the paired lookups, this one only accepts a Guid id.
        /// </summary>
        ComponentVersion SelectComponentVersion(Guid id, string version);
        bool IsComponentVersionFile(string location);

        /// <summary>
        /// Selects the system definitions. Do not forget to set it to CurrentSystemDefinition property!
        /// </summary>
        IReadOnlyCollection<SystemDefinition> GetSystemDefinitions();

        BellaroFileLocation GetBellaroFileLocation(string location);
    }
}
