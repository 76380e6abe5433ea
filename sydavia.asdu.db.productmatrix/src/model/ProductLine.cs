/*
 * A named product line with a required description, a primary component, the component versions it
 * contains, and culture-specific strings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace sydavia.asdu.db.productmatrix.model
{
	public class ProductLine
	{
		public const string IncludeComponentVersion = nameof(ComponentVersions);
		public const string IncludeComponentDefinition = nameof(PrimaryComponent);

		public Guid Id { get; set; }

		/// <summary>
		/// Unlike system definition names, product line names carry no unique index, so duplicates
		/// are allowed.
		/// </summary>
		[Required]
		[StringLength(1024)]
		public string Name { get; set; }

		[Required]
		public string Description { get; set; }

		public virtual ICollection<ComponentVersion> ComponentVersions { get; set; }

		public virtual ComponentDefinition PrimaryComponent { get; set; }

		public virtual ICollection<ProductLineString> ProductLineStrings { get; set; }
	}
}
