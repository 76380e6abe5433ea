/*
 * Builds software component lists from a product matrix reader: all components, or only the latest
 * ones.
 */
using System.Collections.Generic;

namespace sydavia.asdu.common.Interfaces
{
    public interface IInstallChecker
    {
        IEnumerable<ISoftwareComponent> GetAllSoftwareComponents(IProductMatrixReader reader);
        IEnumerable<ISoftwareComponent> GetLatestSoftwareComponents(IProductMatrixReader reader);
    }
}
