/*
 * The rule the update check rests on: DsmProductDatabaseManager.Reload takes the product matrix
 * from the repositories (here the file share, as in the closed-network modes) when it differs from
 * the cached one, and reports an unchanged one as skipped.
 */
using System;
using System.Data.SQLite;
using System.IO;
using System.Threading;
using MessageHubCommon;
using sydavia.asdu.common;
using sydavia.asdu.common.Security;
using sydavia.asdu.dataservice;
using sydavia.cloud.common;
using sydavia.cloud.common.Configurations;
using sydavia.cloud.common.Enum;
using sydavia.filesystem.serviceprovider;
using Xunit;

namespace SoftwareManager.Tests
{
	public class ProductMatrixReloadTests
	{
		[Fact]
		public void Reload_TakesAChangedMatrixFromTheShare_AndSkipsAnUnchangedOne()
		{
			ProductMatrix.Write();
			var share = Path.Combine(ProductMatrix.Folder, "share");
			Directory.CreateDirectory(share);
			var published = Path.Combine(share, "ProductMatrix.db");
			File.Copy(ProductMatrix.DatabaseFile, published, true);
			using (var connection = new SQLiteConnection($"Data Source={published}"))
			{
				connection.Open();
				using (var command = new SQLiteCommand("UPDATE ComponentDefinitions SET Name = 'Viewer Pro' WHERE Name = 'Viewer'", connection))
					command.ExecuteNonQuery();
			}
			var tools = new FileValidationTools();
			File.WriteAllText(published + ".hash", tools.ComputeHash(published));

			var archive = new MultiRepositoryArchiveService(tools, new IPushRepository[0],
				new IPullRepository[] { new SystemIoRepository(new DownloadConfiguration { NetworkShare = share }) })
			{
				LoggerFactory = name => new Logger(name)
			};
			var readersLock = new ReaderWriterLockSlim();
			var manager = new DsmProductDatabaseManager(readersLock, archive, tools);

			Assert.Equal(RepositoryOperationResult.Success, manager.Reload());
			using (var reader = new ProductMatrixReader(readersLock))
				Assert.Equal("Viewer Pro", reader.GetComponentName(ProductMatrix.Viewer, "1.0"));
			Assert.Equal(RepositoryOperationResult.Skipped, manager.Reload());
		}
	}
}
