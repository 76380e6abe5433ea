/*
 * Answers read-only queries against the product catalogue through one Entity Framework context per
 * instance. The constructor takes a read lock on the shared ReaderWriterLockSlim and initialises
 * the data directory before opening the context. Both stay held until Dispose closes the
 * connection, disposes the context and releases the lock. Component lookups all funnel through
 * SelectComponentVersion. The string overloads parse the id first and return null when it is not a
 * GUID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using sydavia.asdu.common.Interfaces;
using sydavia.asdu.db.productmatrix;
using sydavia.asdu.db.productmatrix.model;

namespace sydavia.asdu.dataservice
{
    public class ProductMatrixReader : IProductMatrixReader, IDisposable
    {
        #region Properties

        #region Public

        #region IProductMatrixReader Members

        public ICollection<InstallCommand> GetInstallCommands(string componentId, string version)
        {
            // An id that does not parse as a GUID yields null, the same result as an unknown
            // component version.
            var isComponentId = Guid.TryParse(componentId, out var guid);
            return isComponentId ? GetInstallCommands(guid, version) : null;
        }

        public ICollection<InstallCommand> GetInstallCommands(Guid componentId, string version)
        {
            var componentVersion = SelectComponentVersion(componentId, version);
            // Null when no version matches; otherwise ToList returns a new list of the eagerly
            // included commands.
            return componentVersion == null
                ? null
                : componentVersion.InstallCommands?.ToList();
        }

        public string GetFileLocation(string componentId, string version)
        {
            var isComponentId = Guid.TryParse(componentId, out var guid);
            return isComponentId ? GetFileLocation(guid, version) : null;
        }

        public string GetFileLocation(Guid componentId, string version)
        {
            return SelectComponentVersion(componentId, version)?.Location;
        }

        public string GetComponentName(string componentId, string version)
        {
            var isComponentId = Guid.TryParse(componentId, out var guid);
            return isComponentId ? GetComponentName(guid, version) : null;
        }

        public string GetComponentName(Guid componentId, string version)
        {
            return SelectComponentVersion(componentId, version)?.ComponentDefinition?.Name;
        }

        public ICollection<InstallationSignature> GetInstallationSignatures(string componentId, string componentVersion)
        {
            // Like the other string overloads, an id that is not a GUID or an unknown component
            // version yields null.
            var isComponentId = Guid.TryParse(componentId, out var guid);
            InstallationSignature[] signatures = (isComponentId ? SelectComponentVersion(guid, componentVersion) : null)?
                .InstallationSignatures
                .ToArray();
            if (signatures == null)
            {
                return null;
            }

            // now lazy loads all sub keys of the installation signatures
            foreach (var registrySignature in signatures.OfType<InstallationSignatureRegistry>())
            {
                // Touching SubKeys loads them while the context is still open, so callers can read
                // them after this reader is disposed.
                var subKeys = registrySignature.SubKeys;
            }

            return signatures;
        }
#endregion

        public ComponentVersion SelectComponentVersion(Guid id, string version)
        {
            // Dependencies, signatures and commands are included up front. Matching is exact on
            // both id and version string, so "1.0" and "1.0.0" are different versions.
            return _context.ComponentVersions.Include("ComponentDependencies")
                    .Include("InstallationSignatures")
                    .Include("InstallCommands")
                    .FirstOrDefault(i => i.Component_Id == id &&
                                        i.Version == version);
        }

        public bool IsComponentVersionFile(string relativePath)
        {
            // Runs as a database query comparing the stored relative location exactly.
            return _context.ComponentVersions.Any(cv => cv.Location == relativePath);
        }


        public IReadOnlyCollection<SystemDefinition> GetSystemDefinitions()
        {
            // The array is fully materialised, with each definition's component versions, their
            // dependencies and its signatures loaded before return.
            return _context.SystemDefinitions
                .Include("ComponentVersions.ComponentDependencies")
                .Include("InstallationSignatures")
               .ToArray();
        }

        #endregion

        #region Private

        /// <summary>
        /// Shared with other catalogue users; this instance holds its read lock from construction
        /// until Dispose.
        /// </summary>
        private readonly ReaderWriterLockSlim _productMatrixSync;
        private ProductMatrixContext _context;

        #endregion Private

        #endregion Properties

        #region Ctor

        public ProductMatrixReader(ReaderWriterLockSlim productMatrixSync)
        {
            _productMatrixSync = productMatrixSync;
            // The lock is taken before the context is created. ReaderWriterLockSlim has thread
            // affinity, so Dispose must run on the thread that constructed this reader.
            _productMatrixSync.EnterReadLock();
            try
            {
                DbSettings.ConnectionStringInit();

                _context = new ProductMatrixContext(DbSettings.ProductMatrixConnection, false);
            }
            catch
            {
                // No Dispose runs for a constructor that throws, so the lock is released here.
                _productMatrixSync.ExitReadLock();
                throw;
            }
        }

        #endregion Ctor

        #region Methods

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The context is closed before the lock is released, so no connection stays open
                // once writers can proceed.
                DisposeContext();
                _productMatrixSync.ExitReadLock();
            }
        }

        private void DisposeContext()
        {
            if (_context == null)
            {
                return;
            }

            try
            {
                _context.Database.Connection.Close();
            }
            catch (Exception exception)
            {
                // A failure closing the connection is only written to the console; the finally
                // block still disposes the context.
                Console.WriteLine(exception);
            }
            finally
            {
                _context.Dispose();
                // Nulling the field makes any later DisposeContext call return at the null check.
                _context = null;

                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public BellaroFileLocation GetBellaroFileLocation(string location)
        {
            try
            {
                // Matches on the related component version's location. Any query exception is
                // logged and ends in null, the same result as no match.
                return _context.BellaroFileLocations.Include("ComponentVersion").FirstOrDefault(i => i.ComponentVersion.Location == location);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }

            return null;
        }

        #endregion Methods
    }
}
