/*
 * Hash, certificate and Authenticode checks of downloaded files and installers.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using sydavia.cloud.common;

namespace sydavia.asdu.common.Security
{
    /// <summary>
    /// File checks for downloads and installers. Hashes are MD5 as lower-case hex, the form the
    /// product matrix, the S3 "md5chksum" metadata and the ".hash" files hold; they are compared
    /// ignoring case. A signed file must carry a certificate that chains to a trusted root, and its
    /// Authenticode signature must pass the Windows trust API.
    /// </summary>
    public class FileValidationTools : IFileValidation
    {
        /// <summary>
        /// Null when there is no file at the path (a pull's destination before the first copy).
        /// </summary>
        public string ComputeHash(string path)
        {
            if (!File.Exists(path))
                return null;
            using (var md5 = MD5.Create())
            using (var stream = File.OpenRead(path))
            {
                return string.Concat(md5.ComputeHash(stream).Select(b => b.ToString("x2")));
            }
        }

        /// <summary>
        /// False when there is no hash to compare with or no file at the path.
        /// </summary>
        public bool VerifyIntegrity(string hash, string path)
        {
            if (string.IsNullOrWhiteSpace(hash) || !File.Exists(path))
                return false;

            return string.Equals(ComputeHash(path), hash.Trim(), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// True when every file is signed with a certificate whose chain builds to a trusted root
        /// and is in its validity period.
        /// </summary>
        public bool IsCertificateValid(string[] paths)
        {
            return paths.All(IsCertificateValid);
        }

        private static bool IsCertificateValid(string path)
        {
            X509Certificate2 certificate;
            try
            {
                certificate = new X509Certificate2(X509Certificate.CreateFromSignedFile(path));
            }
            catch (CryptographicException)
            {
                // Not signed, or no such file.
                return false;
            }

            using (var chain = new X509Chain())
            {
                chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                return chain.Build(certificate);
            }
        }

        public bool IsAuthenticodeValid(string path)
        {
            return WinTrustNativeMethods.VerifyFile(path) == 0;
        }
    }
}
