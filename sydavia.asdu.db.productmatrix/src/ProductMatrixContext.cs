/*
 * Entity Framework context over the product-matrix tables, with one set per entity kind. The
 * constructor only records whether to rebuild the database. OnModelCreating then picks an
 * initializer from that flag and the connection type, registers it, and on SQLite switches the
 * journal mode to WAL.
 */
using System.Data.Common;
using System.Data.Entity;
using System.Data.SQLite;
using sydavia.asdu.db.productmatrix.model;
using SQLite.CodeFirst;

// ReSharper disable UseNameofExpression

#pragma warning disable 1591

namespace sydavia.asdu.db.productmatrix
{
	public class ProductMatrixContext : DbContext
	{
		/// <summary>
		/// When true, initialization drops and recreates the schema instead of creating it only if
		/// it is missing.
		/// </summary>
		private readonly bool _dropAndCreateNew;

		public ProductMatrixContext(string nameOrConnectionString, bool dropAndCreateNew = false) : base(
			nameOrConnectionString)
		{
			_dropAndCreateNew = dropAndCreateNew;
		}

		protected override void OnModelCreating(DbModelBuilder modelBuilder)
		{
			// A SQLite connection gets a SQLite.CodeFirst initializer built from this
			// modelBuilder, and any other connection gets the matching Entity Framework one; for
			// example, dropAndCreateNew true on SQLite yields SqliteDropCreateDatabaseAlways.
			var initializer = this._dropAndCreateNew
								  ? Database.Connection is SQLiteConnection
										? (IDatabaseInitializer<ProductMatrixContext>)
										  new SqliteDropCreateDatabaseAlways<ProductMatrixContext>(modelBuilder)
										: new DropCreateDatabaseAlways<ProductMatrixContext>()
								  : Database.Connection is SQLiteConnection
									  ? (IDatabaseInitializer<ProductMatrixContext>)
										new SqliteCreateDatabaseIfNotExists<ProductMatrixContext>(
											modelBuilder)
									  : new CreateDatabaseIfNotExists<ProductMatrixContext>();

			Database.SetInitializer(initializer);

			if (Database.Connection is SQLiteConnection)
				SetJournalModeToWal();

		}

		private void SetJournalModeToWal()
		{
			var conn = this.Database.Connection;
			conn.Open();

			using (var cmd = conn.CreateCommand())
			{
				cmd.CommandText = "PRAGMA journal_mode=WAL;";
				cmd.ExecuteNonQuery();
			}
		}

		public virtual DbSet<ComponentDefinition> ComponentDefinitions { get; set; }

		public virtual DbSet<ComponentVersion> ComponentVersions { get; set; }

		public virtual DbSet<ProductLine> ProductLines { get; set; }

		public virtual DbSet<SystemDefinition> SystemDefinitions { get; set; }

		public virtual DbSet<ComponentDependency> ComponentDependencies { get; set; }

		public virtual DbSet<InstallationSignature> InstallationSignatures { get; set; }

		public virtual DbSet<ComponentDefinitionString> ComponentDefinitionStrings { get; set; }

		public virtual DbSet<ComponentVersionString> ComponentVersionStrings { get; set; }

		public virtual DbSet<ProductLineString> ProductLineStrings { get; set; }

		public virtual DbSet<BellaroFileLocation> BellaroFileLocations { get; set; }
	}
}
