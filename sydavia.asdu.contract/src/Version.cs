/*
 * Internal contract version constant, which every v1 message passes as Ver1.
 */
namespace sydavia.asdu.contract
{
	internal static class Version
	{
		public const int Ver1 = 1;
	}
}
