/*
 * Common part of every file repository: its place in the order in which repositories are tried
 * (lower Priority first).
 */
namespace sydavia.cloud.common
{
	public interface IRepository
	{
		int Priority { get; set; }
	}
}
