/*
 * Abstract base for a component version's install steps, holding the file, an optional execution
 * order and the owning version.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace sydavia.asdu.db.productmatrix.model
{
   abstract public class InstallCommand
	{
      public const string IncludeComponentVersion = nameof(ComponentVersion);
      protected InstallCommand()
      {
	      // Each new command gets its Guid key at construction, before it is saved.
	      Id = System.Guid.NewGuid();
	  }
	  
      public System.Guid Id { get; set; }
      public string File { get; set; }
      public int? ExecutionOrder { get; set; }
	  
      public virtual ComponentVersion ComponentVersion { get; set; }
   }
}
