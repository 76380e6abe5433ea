/*
 * Describes one software component version: Guid identity, version, display texts, state, company,
 * file name and two flags.
 */
using System;

namespace sydavia.asdu.common.Interfaces
{
    public interface ISoftwareComponent
    {
        /// <summary>
        /// ComponentId and Version match the Guid-and-version arguments that IProductMatrixReader
        /// lookups take.
        /// </summary>
        Guid ComponentId { get; set; }
        string Version { get; set; }
        string Title { get; set; }
        string Description { get; set; }
        string ReleaseNotes { get; set; }
        string FindOutMore { get; set; }
        Enums.SoftwareStates State { get; set; }
        string Type { get; set; }
        string Company { get; set; }
        string FileName { get; set; }
        bool Modifiable { get; set; }
        bool CanRunUnattended { get; set; }
    }
}
