/*
 * Holds culture-specific texts for one component version, keyed by the version's two key columns
 * plus a culture, so each version has at most one row per culture.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace sydavia.asdu.db.productmatrix.model
{
	public class ComponentVersionString
	{
		[Key, Column(Order = 1), ForeignKey(nameof(ComponentVersion))]
		public Guid ComponentVersion_Component_Id { get; set; }

		[Key, Column(Order = 2), ForeignKey(nameof(ComponentVersion))]
		public string ComponentVersion_Version { get; set; }

		[Key, Column(Order = 3)]
		[StringLength(20)]
		public string Culture { get; set; }

		public string Description { get; set; }
		public string ReleaseNotes { get; set; }
		public string FindOutMore { get; set; }
		public virtual ComponentVersion ComponentVersion { get; set; }
	}

	/// <summary>
	/// Takes its Id and Culture key and its Name and Description from LocalizedString.
	/// </summary>
	public class ComponentDefinitionString:LocalizedString
	{
	}
}
