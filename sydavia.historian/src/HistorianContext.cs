using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using sydavia.historian.model;


namespace sydavia.historian
{
  public class HistorianContext : DbContext
  {
    private readonly bool _dropAndCreateNew;

    /// <summary>
    /// Runs once per AppDomain, before any context is created, so the data directory exists before
    /// the first connection.
    /// </summary>
    static HistorianContext()
    {
      DbSettings.ConnectionStringInit();
    }

    /// <summary>
    /// Every context connects through the named connection string from DbSettings.
    /// </summary>
    public HistorianContext(bool dropAndCreateNew = false)
      : base(DbSettings.HistorianConnection)
    {
      _dropAndCreateNew = dropAndCreateNew;
    }

    protected override void OnModelCreating(DbModelBuilder modelBuilder)
    {
      // The SQLite provider needs its own initializers built from the model builder; other
      // providers use the stock Entity Framework ones.
      if (_dropAndCreateNew)
        Database.SetInitializer(Database.Connection is System.Data.SQLite.SQLiteConnection
          ? (IDatabaseInitializer<HistorianContext>)new SQLite.CodeFirst.SqliteDropCreateDatabaseAlways<HistorianContext>(modelBuilder)
          : new DropCreateDatabaseAlways<HistorianContext>());
      else
        Database.SetInitializer(Database.Connection is System.Data.SQLite.SQLiteConnection
          ? (IDatabaseInitializer<HistorianContext>)new SQLite.CodeFirst.SqliteCreateDatabaseIfNotExists<HistorianContext>(modelBuilder)
          : new CreateDatabaseIfNotExists<HistorianContext>());
    }

    public virtual DbSet<HistorianEvent> Events { get; set; }
  }
}
