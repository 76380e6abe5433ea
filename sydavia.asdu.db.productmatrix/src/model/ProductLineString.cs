/*
 * Culture-specific name and description for a product line, keyed as in LocalizedString.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace sydavia.asdu.db.productmatrix.model
{
	public class ProductLineString : LocalizedString
	{
	}
}
