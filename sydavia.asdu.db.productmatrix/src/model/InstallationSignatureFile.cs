/*
 * Signature kind that describes a file by path, file version and product version, stored in its
 * own table.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace sydavia.asdu.db.productmatrix.model
{
	[Table(nameof(InstallationSignatureFile))]
	public class InstallationSignatureFile : InstallationSignature
	{
		public const string TableName = nameof(InstallationSignatureFile);
		public string Path { get; set; }
		public string FileVersion { get; set; }
		public string ProductVersion { get; set; }
	}
}
