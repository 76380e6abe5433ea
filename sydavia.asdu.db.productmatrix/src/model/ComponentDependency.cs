/*
 * Records that a component must be present at no lower than a given version, pointing to the
 * component definition through ComponentId.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace sydavia.asdu.db.productmatrix.model
{
	public class ComponentDependency
	{
		/// <summary>
		/// Equals the name of the Component navigation property.
		/// </summary>
		public const string IncludeComponent = "Component";

		[Key]
		public int Id { get; set; }

		[Required]
		[ForeignKey(nameof(Component))]
		public Guid ComponentId { get; set; }

		/// <summary>
		/// the dependent component version e.g. 1.2.3.22222
		/// </summary>
		[Required]
		[StringLength(20)]
		public string MinVersion { get; set; }

		public ComponentDefinition Component { get; set; }
	}
}
