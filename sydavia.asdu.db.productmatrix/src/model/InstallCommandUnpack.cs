/*
 * Install step that unpacks its file to a destination, stored in its own table.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace sydavia.asdu.db.productmatrix.model
{
	[Table(TableName)]
	public class InstallCommandUnpack : InstallCommand
	{
		public const string TableName = "InstallCommandsUnpack";

		public string Destination { get; set; }
		
	}
}
