/*
 * A test code-signing certificate under a test root that the machine trusts while the tests run
 * (update-ca-certificates also feeds Mono's store), and Authenticode signing with osslsigncode, so
 * downloads pass the product's certificate and Authenticode checks.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Download.Tests
{
	public sealed class Signer : IDisposable
	{
		private const string TrustedRoot = "/usr/local/share/ca-certificates/download-tests-root.crt";
		private readonly string _folder;

		public Signer(string folder)
		{
			_folder = Directory.CreateDirectory(Path.Combine(folder, "signer")).FullName;
			Run("openssl", "req -x509 -newkey rsa:2048 -nodes -keyout root.key -out root.crt -days 2 -subj \"/CN=Download Tests Root\" -addext basicConstraints=critical,CA:TRUE -addext keyUsage=critical,keyCertSign");
			Run("openssl", "req -newkey rsa:2048 -nodes -keyout signer.key -out signer.csr -subj \"/CN=Download Tests Signer\"");
			File.WriteAllText(Path.Combine(_folder, "ext.cnf"), "extendedKeyUsage=codeSigning\nkeyUsage=digitalSignature\n");
			Run("openssl", "x509 -req -in signer.csr -CA root.crt -CAkey root.key -CAcreateserial -out signer.crt -days 2 -extfile ext.cnf");
			File.Copy(Path.Combine(_folder, "root.crt"), TrustedRoot, true);
			Run("update-ca-certificates", "");
		}

		/// <summary>
		/// The bytes of a PE file (a small assembly of the product), to sign as an installer.
		/// </summary>
		public static byte[] Executable => File.ReadAllBytes(typeof(sydavia.common.Utilities.PwdEncrypter).Assembly.Location);

		/// <summary>
		/// Signs a PE file (whatever follows its sections is signed with it) and returns the signed bytes.
		/// </summary>
		public byte[] Sign(byte[] portableExecutable)
		{
			var unsigned = Path.Combine(_folder, "unsigned");
			var signed = Path.Combine(_folder, "signed");
			File.WriteAllBytes(unsigned, portableExecutable);
			File.Delete(signed);
			Run("osslsigncode", $"sign -certs signer.crt -key signer.key -in \"{unsigned}\" -out \"{signed}\"");
			return File.ReadAllBytes(signed);
		}

		private void Run(string program, string arguments)
		{
			var info = new ProcessStartInfo(program, arguments) { WorkingDirectory = _folder, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
			using (var process = Process.Start(info))
			{
				var output = process.StandardOutput.ReadToEndAsync();
				var error = process.StandardError.ReadToEnd();
				process.WaitForExit();
				if (process.ExitCode != 0) throw new Exception($"{program} {arguments}: {output.Result}{error}");
			}
		}

		public void Dispose()
		{
			File.Delete(TrustedRoot);
			Run("update-ca-certificates", "--fresh");
		}
	}
}
