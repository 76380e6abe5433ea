/*
 * Signature kind that describes registry values: a root key, the registry view to read through,
 * and a set of sub-key entries that each give a value kind, a name and the value as text.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.Win32;

namespace sydavia.asdu.db.productmatrix.model
{
	[Table(nameof(InstallationSignatureRegistry))]
	public class InstallationSignatureRegistry : InstallationSignature
	{
		public const string TableName = nameof(InstallationSignatureRegistry);
		public const string IncludeInstallationSignatureRegistrySubKeyEntry = nameof(SubKeys);
		public string RootKey { get; set; }
		/// <summary>
		/// RegistryView.Default selects the view native to the running process.
		/// </summary>
		public RegistryView Mode { get; set; } = RegistryView.Default;
		public virtual ICollection<InstallationSignatureRegistrySubKeyEntry> SubKeys { get; set; }
	}

	public class InstallationSignatureRegistrySubKeyEntry
	{
		public const string IncludeInstallationSignatureRegistry = nameof(InstallationSignatureRegistry);

		public InstallationSignatureRegistrySubKeyEntry()
		{
			// A new Guid is assigned at construction, so each entry has its key before it is
			// saved.
			Id = System.Guid.NewGuid();
		}

		public System.Guid Id { get; set; }

		[ForeignKey(nameof(InstallationSignatureRegistry))]
		public System.Guid InstallationSignatureRegistryId { get; set; }

		public string SubKey { get; set; }

		public RegistryValueKind Kind { get; set; }

		public string Name { get; set; }

		public string Value { get; set; }

		public virtual InstallationSignatureRegistry InstallationSignatureRegistry { get; set; }
	}
}
