/*
 * Checks on a file: its hash, whether it matches a given hash, and whether it is signed.
 */
namespace sydavia.cloud.common
{
	public interface IFileValidation
	{
		string ComputeHash(string path);

		bool VerifyIntegrity(string hash, string path);

		bool IsCertificateValid(string[] paths);

		bool IsAuthenticodeValid(string path);
	}
}
