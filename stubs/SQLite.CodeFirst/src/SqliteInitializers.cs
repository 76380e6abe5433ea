/*
 * Stand-in for the SQLite.CodeFirst package (not served): the two database initializers the
 * contexts use. They build the model from the context's DbModelBuilder and create its tables,
 * keys, foreign keys and indexes in SQLite from the store metadata (index names get the table
 * name in front, as SQLite wants them unique in the whole database).
 */
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Infrastructure.Annotations;
using System.Linq;

namespace SQLite.CodeFirst
{
	public class SqliteCreateDatabaseIfNotExists<TContext> : IDatabaseInitializer<TContext> where TContext : DbContext
	{
		private readonly DbModelBuilder _modelBuilder;

		public SqliteCreateDatabaseIfNotExists(DbModelBuilder modelBuilder)
		{
			_modelBuilder = modelBuilder;
		}

		public virtual void InitializeDatabase(TContext context)
		{
			SqliteSchema.Create(context, _modelBuilder, false);
		}
	}

	public class SqliteDropCreateDatabaseAlways<TContext> : IDatabaseInitializer<TContext> where TContext : DbContext
	{
		private readonly DbModelBuilder _modelBuilder;

		public SqliteDropCreateDatabaseAlways(DbModelBuilder modelBuilder)
		{
			_modelBuilder = modelBuilder;
		}

		public virtual void InitializeDatabase(TContext context)
		{
			SqliteSchema.Create(context, _modelBuilder, true);
		}
	}

	internal static class SqliteSchema
	{
		public static void Create(DbContext context, DbModelBuilder modelBuilder, bool dropFirst)
		{
			var container = modelBuilder.Build(context.Database.Connection).StoreModel.Container;
			var sql = new List<string>();
			if (dropFirst)
				sql.AddRange(container.EntitySets.Reverse().Select(s => $"DROP TABLE IF EXISTS {Q(Table(s))};"));

			foreach (var set in container.EntitySets)
			{
				var type = set.ElementType;
				var keys = type.KeyProperties;
				var rowIdKey = keys.Count == 1 && keys[0].IsStoreGeneratedIdentity && keys[0].PrimitiveType.ClrEquivalentType.IsPrimitive;
				var lines = type.Properties.Select(p => rowIdKey && p == keys[0]
					? $"{Q(p.Name)} INTEGER PRIMARY KEY"
					: $"{Q(p.Name)} {p.TypeName}{(p.Nullable ? "" : " NOT NULL")}").ToList();
				if (!rowIdKey)
					lines.Add($"PRIMARY KEY ({string.Join(", ", keys.Select(k => Q(k.Name)))})");

				foreach (var association in container.AssociationSets.Where(a => a.AssociationSetEnds[a.ElementType.Constraint.ToRole.Name].EntitySet == set))
				{
					var constraint = association.ElementType.Constraint;
					var principal = association.AssociationSetEnds[constraint.FromRole.Name].EntitySet;
					lines.Add($"FOREIGN KEY ({string.Join(", ", constraint.ToProperties.Select(p => Q(p.Name)))}) REFERENCES {Q(Table(principal))} ({string.Join(", ", constraint.FromProperties.Select(p => Q(p.Name)))})"
						+ (constraint.FromRole.DeleteBehavior == OperationAction.Cascade ? " ON DELETE CASCADE" : ""));
				}

				sql.Add($"CREATE TABLE IF NOT EXISTS {Q(Table(set))} ({string.Join(", ", lines)});");

				var indexes = type.Properties
					.SelectMany(p => p.MetadataProperties.Select(m => m.Value).OfType<IndexAnnotation>().SelectMany(a => a.Indexes).Select(i => new { Property = p, Index = i }))
					.GroupBy(x => x.Index.Name ?? "IX_" + x.Property.Name);
				foreach (var index in indexes)
					sql.Add($"CREATE {(index.Any(x => x.Index.IsUnique) ? "UNIQUE " : "")}INDEX IF NOT EXISTS {Q(Table(set) + "_" + index.Key)} ON {Q(Table(set))} ({string.Join(", ", index.OrderBy(x => x.Index.Order).Select(x => Q(x.Property.Name)))});");
			}

			foreach (var statement in sql)
				context.Database.ExecuteSqlCommand(TransactionalBehavior.DoNotEnsureTransaction, statement);
		}

		private static string Table(EntitySet set) => set.Table ?? set.Name;

		private static string Q(string name) => "\"" + name.Replace("\"", "\"\"") + "\"";
	}
}
