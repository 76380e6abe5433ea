using sydavia.historian.contract;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace sydavia.historian.model
{
  public class HistorianEvent
  {
    /// <summary>
    /// The key is assigned by the database and grows with each insert, which is what paging by key
    /// offset depends on.
    /// </summary>
    [Key]
    [Required]
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    public int EventKey { get; set; }

    [Required]
    public DateTime Date { get; set; }

    /// <summary>
    /// Id holds the component id and is not unique; many events share it.
    /// </summary>
    [Required]
    public Guid Id { get; set; }

    [Required]
    [StringLength(256)]
    public string SoftwareSource { get; set; }

    /// <summary>
    /// Version and MachineName are optional; Version is limited to 20 characters and SoftwareSource
    /// to 256.
    /// </summary>
    [StringLength(20)]
    public string Version { get; set; }

    [StringLength(256)]
    public string MachineName { get; set; }

    [Required]
    public EventSeverity Severity { get; set; }

    [Required]
    public string Category { get; set; }

    [Required]
    public string Summary { get; set; }

    [Required]
    public string Details { get; set; }
  }
}
