using sydavia.cloud.common.Enum;

namespace sydavia.asdu.common.Interfaces
{
    /// <summary>
    /// Keeps the locally cached product matrix current and archived.
    /// </summary>
    public interface IProductMatrixMaintenance
    {
        /// <summary>
        /// triggers a reload of product matrix from cloud if cached data is expired
        /// </summary>
        RepositoryOperationResult Reload();
        /// <summary>
        /// Copies the product matrix file to an arhive location with an appendix of archive_yyyymmddHHmmssfff.
        /// Does not remove the original product matrix file and does not update the product matrix file from cloud!
        /// </summary>
        void Archive();
    }
}
