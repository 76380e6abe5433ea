/*
 * Base for culture-specific name and description rows, keyed by an owner Guid plus a culture of up
 * to 20 characters.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace sydavia.asdu.db.productmatrix.model
{
	public class LocalizedString
	{
		[Key, Column(Order = 1)]
		public Guid Id { get; set; }

		[Key, Column(Order = 2)]
		[StringLength(20)]
		public string Culture { get; set; }

		public string Name { get; set; }
		public string Description { get; set; }
	}
}
