/*
 * The hash rule downloads are checked with: FileValidationTools gives MD5 as lower-case hex (the
 * form the product matrix, S3's md5chksum metadata and .hash files hold) and VerifyIntegrity
 * compares with it ignoring case, refusing a missing hash or file.
 */
using System.IO;
using sydavia.asdu.common.Security;
using Xunit;

namespace SoftwareManager.Tests
{
	public class FileValidationToolsTests
	{
		[Fact]
		public void Hash_IsMd5Hex_AndVerifyIntegrityAcceptsOnlyThatFilesHash()
		{
			var file = Path.GetTempFileName();
			try
			{
				File.WriteAllText(file, "abc");
				var tools = new FileValidationTools();

				Assert.Equal("900150983cd24fb0d6963f7d28e17f72", tools.ComputeHash(file));
				Assert.True(tools.VerifyIntegrity("900150983CD24FB0D6963F7D28E17F72", file));
				Assert.False(tools.VerifyIntegrity("d41d8cd98f00b204e9800998ecf8427e", file));
				Assert.False(tools.VerifyIntegrity(null, file));
				Assert.False(tools.VerifyIntegrity("900150983cd24fb0d6963f7d28e17f72", file + ".missing"));
			}
			finally
			{
				File.Delete(file);
			}
		}
	}
}
