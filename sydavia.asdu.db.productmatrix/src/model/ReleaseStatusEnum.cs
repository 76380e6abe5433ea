/*
 * Release stages are ordered by value from Staged to Released, with Deprecated below all of them.
 */
namespace sydavia.asdu.db.productmatrix.model
{
	public enum ReleaseStatusEnum
	{
		Staged = 0,
		PreRelease = 1,
		LimitedRelease = 2,
		Released = 3,
		Deprecated = -1
	}
}
