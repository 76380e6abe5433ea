using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace sydavia.asdu.db.productmatrix.model
{
	public class ComponentDefinition
	{
		/// <summary>
		/// Pass this name to Include to load a definition's versions eagerly.
		/// </summary>
		public const string IncludeComponentVersion = nameof(ComponentVersions);

		public Guid Id { get; set; }

		/// <summary>
		/// The component name (stored in the SCMcsv & SCMxml as 'ComponentName')
		/// </summary>
		[Required]
		[StringLength(1024)]
		[Index("IX_ComponentName", IsUnique = true)]
		public string Name { get; set; }

		/// <summary>
		/// A human readable description of the component. The description is the default description.
		/// A culture specific descriptions is fetched from table 'ComponentDefinitionStrings' using 'Id' ('{GUID}')
		/// </summary>
		public string Description { get; set; }

		/// <summary>
		/// What type of component is this, DLL, Installer, MSIPackage, etc... Helps with processing the component
		/// </summary>
		public string Type { get; set; }

		/// <summary>
		/// Is this component a third party, "External" component?
		/// e.g: Visual C++ x86, DotNetFx45, etc...
		/// </summary>
		public bool IsExternal { get; set; }

		/// <summary>
		/// Does the install of this component require ASDU to restart
		/// </summary>
		public bool RequiresASDURestart { get; set; }

		/// <summary>
		/// Who supplied the component
		/// </summary>
		public string Company { get; set; }

		public virtual ICollection<ComponentVersion> ComponentVersions { get; set; }

		public virtual ICollection<ComponentDefinitionString> ComponentDefinitionStrings { get; set; }
	}
}
