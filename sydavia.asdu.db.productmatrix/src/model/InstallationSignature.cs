/*
 * Abstract base for a signature that can be tied to a system definition and a component version;
 * subclasses describe what it consists of.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace sydavia.asdu.db.productmatrix.model
{
	abstract public class InstallationSignature
	{
		public const string IncludeSystemDefinition = nameof(SystemDefinition);
		public const string IncludeComponentVersion = nameof(ComponentVersion);
		
		public Guid Id { get; set; }

		/// <summary>
		/// The unique index covers every signature kind, so no two signatures may share a name.
		/// </summary>
		[Required]
		[StringLength(1024)]
		[Index("IX_InstallationSignatureName", IsUnique = true)]
		public string Name { get; set; }

		public virtual SystemDefinition SystemDefinition { get; set; }

		public virtual ComponentVersion ComponentVersion { get; set; }
	}
}
