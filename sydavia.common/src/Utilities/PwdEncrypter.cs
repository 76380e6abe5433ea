/*
 * Credentials are stored protected with the machine's data-protection key (DPAPI, machine scope),
 * base64 encoded; Decrypt returns the plain text.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace sydavia.common.Utilities
{
	public static class PwdEncrypter
	{
		public static string Decrypt(string encrypted)
		{
			var plain = ProtectedData.Unprotect(Convert.FromBase64String(encrypted), null, DataProtectionScope.LocalMachine);
			return Encoding.UTF8.GetString(plain);
		}
	}
}
