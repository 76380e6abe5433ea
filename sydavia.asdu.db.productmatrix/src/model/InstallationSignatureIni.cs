/*
 * Signature kind that describes one value in an INI file by path, section, name and value, stored
 * in its own table.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace sydavia.asdu.db.productmatrix.model
{
	[Table(nameof(InstallationSignatureIni))]
	public class InstallationSignatureIni : InstallationSignature
	{
		public const string TableName = nameof(InstallationSignatureIni);
		public string Path { get; set; }
		public string IniSection { get; set; }
		public string IniName { get; set; }
		public string IniValue { get; set; }
	}
}
