/*
 * Outcome of a repository pull or push, a download or a product-matrix reload. Skipped means no
 * transfer was needed (the caller refused it, or the target already holds that content).
 */
namespace sydavia.cloud.common.Enum
{
	public enum RepositoryOperationResult
	{
		Success,
		Skipped,
		Cancelled,
		Error,
		SourceNotReachable
	}
}
