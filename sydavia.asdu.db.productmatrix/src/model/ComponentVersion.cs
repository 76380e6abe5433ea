using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;

namespace sydavia.asdu.db.productmatrix.model
{
	/// <summary>
	/// One row per release of a component, keyed by the component id plus the version text.
	/// </summary>
	public class ComponentVersion
	{
   public const string TableName = "ComponentVersions";
      
      public const string IncludeInstallCommand = nameof(InstallCommands);
		public const string IncludeSystemDefinition = nameof(CompatibleSystemDefinitions);
		public const string IncludeProductLine = nameof(Products);
		public const string IncludeComponentDependency = nameof(ComponentDependencies);
		public const string IncludeInstallationSignature = nameof(InstallationSignatures);
		public const string IncludeComponentDefinition = nameof(ComponentDefinition);

		private Version _versionInfo;

		[Key,Column(Order = 1), ForeignKey(nameof(ComponentDefinition))]
		public Guid Component_Id { get; set; }

		/// <summary>
		/// Limited to 20 characters and part of the key, so the same version text can appear under
		/// different components.
		/// </summary>
		[Key, Column(Order = 2)]
		[StringLength(20)]
		public string Version { get; set; }

		public bool ModifiableInstall { get; set; }

		/// <summary>
		/// Parsed lazily and cached, so later changes to Version are not reflected, and text that
		/// is not a valid System.Version makes this throw.
		/// </summary>
		[NotMapped]
		public Version VersionInfo => _versionInfo ?? (_versionInfo = new Version(this.Version));

		[NotMapped]
		public string UpdatesVersion { get; set; }

		[StringLength(1024)]		
		public string SAPPartNumber { get; set; }

		[StringLength(1024)]
		public string FDA_UDI { get; set; }

		/// <summary>
		/// A human readable description of the component. The description is the default description.
		/// A culture specific descriptions is fetched from table 'ComponentDefinitionStrings' using 'ComponentDefinition.Id' ('{GUID}')
		/// </summary>
		public string Description { get; set; }
		public string Hash { get; set; }
		public long Size { get; set; }
		[StringLength(4000)]
		public string Location { get; set; }
		public string FindOutMore { get; set; }
		public string ReleaseNotes { get; set; }

		/// <summary>
		/// Is this component version a pre release or "Live" (generally released)?
		/// Generally the components are defined as Released but tag certain service pushes as pre-release, then flagged to released later
		/// </summary>
		public ReleaseStatusEnum ReleaseStatus { get; set; }

		public virtual ComponentDefinition ComponentDefinition { get; set; }

		public virtual ICollection<InstallCommand> InstallCommands { get; set; }

		public virtual ICollection<SystemDefinition> CompatibleSystemDefinitions { get; set; }

		public virtual ICollection<ProductLine> Products { get; set; }

		public virtual ICollection<ComponentDependency> ComponentDependencies { get; set; }

		public virtual ICollection<InstallationSignature> InstallationSignatures { get; set; }

		public virtual ICollection<ComponentVersionString> ComponentVersionStrings { get; set; }

		/// <summary>
		/// Two versions match when the component id is equal and the version text is equal ignoring
		/// case. Two nulls match, and null never equals non-null.
		/// </summary>
		public class EqualityComparer : IEqualityComparer<ComponentVersion>
		{
			public bool Equals(ComponentVersion x, ComponentVersion y)
			{
				if (x != null && y != null)
				{
					return x.Component_Id.Equals(y.Component_Id) && x.Version.Equals(y.Version, StringComparison.InvariantCultureIgnoreCase);
				}

				return x == y;
			}

			/// <summary>
			/// A constant hash puts every item in one bucket. Hash-based sets still fall back to
			/// Equals, but lookups become linear.
			/// </summary>
			public int GetHashCode(ComponentVersion obj)
			{
				return 0;
			}
		}
	}
}
