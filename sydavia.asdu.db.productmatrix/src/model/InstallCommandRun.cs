/*
 * Install step that runs a command, with a silent variant, stored in its own table.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace sydavia.asdu.db.productmatrix.model
{
	[Table(TableName)]
	public class InstallCommandRun : InstallCommand
	{
		public const string TableName = "InstallCommandsRun";

		public string Command { get; set; }
		public string CommandSilent { get; set; }
	}
}
