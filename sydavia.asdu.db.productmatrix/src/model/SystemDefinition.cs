using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace sydavia.asdu.db.productmatrix.model
{
	/// <summary>
	/// A target system that component versions declare compatibility with. The name must be unique.
	/// </summary>
	public class SystemDefinition
	{
		public const string IncludeComponentVersion = nameof(ComponentVersions);
		public const string IncludeInstallationSignature = nameof(InstallationSignatures);

		[Key]
		public Guid Id { get; set; }

		/// <summary>
		/// A name for the system
		/// </summary>
		[Required]
		[StringLength(1024)]
		[Index("IX_SystemName", IsUnique = true)]
		public string Name { get; set; }

		/// <summary>
		/// A human readable description of the system. The description is the default description. 
		/// </summary>
		[Required]
		public string Description { get; set; }

		public virtual ICollection<ComponentVersion> ComponentVersions { get; set; }

		public virtual ICollection<InstallationSignature> InstallationSignatures { get; set; }
	}
}
