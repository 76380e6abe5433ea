/*
 * Records where the file for one component version is stored and what its hash is, keyed by that
 * version's composite key, with a comparer that matches entries field by field.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace sydavia.asdu.db.productmatrix.model
{
	public class BellaroFileLocation
	{
		public const string TableName = "BellaroFileLocations";
		public const string IncludeComponentVersion = nameof(ComponentVersion);

		/// <summary>
		/// Key columns 1 and 2 follow ComponentVersion's Component_Id and Version key order, so
		/// together they form the foreign key to a single version.
		/// </summary>
		[Key, Column(Order = 1), ForeignKey(nameof(ComponentVersion))]
		public Guid ComponentVersion_Component_Id { get; set; }

		[Key, Column(Order = 2)]
		[StringLength(20)]
		[ForeignKey(nameof(ComponentVersion))]
		public string ComponentVersion_Version { get; set; }

		[Required]
		[StringLength(4000)]
		public string LocationUri { get; set; }

		[Required]
		[System.ComponentModel.DataAnnotations.StringLength(1024)]
		public string Hash { get; set; }

		public virtual ComponentVersion ComponentVersion { get; set; }

		public class EqualityComparer : IEqualityComparer<BellaroFileLocation>
		{
			/// <summary>
			/// Two nulls are equal and one null never equals an entry; otherwise Ids must match
			/// exactly while version, location and hash ignore case.
			/// </summary>
			public bool Equals(BellaroFileLocation x, BellaroFileLocation y)
			{
				if (x != null && y != null)
				{
					return x.ComponentVersion_Component_Id.Equals(y.ComponentVersion_Component_Id) &&
						   x.ComponentVersion_Version.Equals(y.ComponentVersion_Version, StringComparison.InvariantCultureIgnoreCase) &&
						   x.LocationUri.Equals(y.LocationUri, StringComparison.OrdinalIgnoreCase) &&
						   x.Hash.Equals(y.Hash, StringComparison.OrdinalIgnoreCase);
				}

				return x == y;
			}

			/// <summary>
			/// A constant code stays consistent with the case-insensitive Equals, since any two
			/// entries it calls equal get the same hash.
			/// </summary>
			public int GetHashCode(BellaroFileLocation obj)
			{
				return 0;
			}
		}
	}
}
