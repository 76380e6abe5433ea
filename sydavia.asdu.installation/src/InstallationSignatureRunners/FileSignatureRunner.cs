/*
 * Decides whether one file-based installation signature is met. The file must exist, and its
 * product and file version strings must equal the expected ones, where an empty expectation
 * accepts any version. Any exception while checking is rethrown as InstallationSignatureException
 * carrying the signature name.
 */
using System;
using System.Diagnostics;
using System.IO;
using sydavia.asdu.common;
using sydavia.asdu.common.Interfaces;
using sydavia.asdu.common.Properties;
using sydavia.asdu.db.productmatrix.model;

namespace sydavia.asdu.installation.InstallationSignatureRunners
{
    public class FileSignatureRunner : IInstallationSignatureRunner
    {
        private readonly InstallationSignatureFile _fileSignature;

        public FileSignatureRunner(InstallationSignatureFile fileSignature)
        {
            this._fileSignature = fileSignature;
        }

        public bool IsInstalled()
        {
            // Stays false when the file does not exist, so a missing file reads as not installed
            // rather than as an error.
            bool result = false;

            try
            {
                if (CheckPathIsValid(this._fileSignature))
                {
                    FileVersionInfo fileVersionInfo = FileVersionInfo.GetVersionInfo(this._fileSignature.Path);
                    // Both checks must pass; e.g. ProductVersion "2.1" with an empty FileVersion
                    // compares only the product version, as exact strings.
                    result = CheckProductVersionIsValid(this._fileSignature, fileVersionInfo) && CheckFileVersionIsValid(this._fileSignature, fileVersionInfo);
                }
            }
            catch (Exception ex)
            {
                // Actually there could be others to handle, but wrap them silently into an exception
                throw new InstallationSignatureException(this._fileSignature.Name + " " + Resources.SignatureValidationDefaultErrorMessage, ex);
            }

            return result;
        }

        private static bool CheckPathIsValid(InstallationSignatureFile file)
        {
            return File.Exists(file.Path);
        }

        private static bool CheckProductVersionIsValid(InstallationSignatureFile signature, FileVersionInfo fileVersionInfo)
        {
            return string.IsNullOrEmpty(signature.ProductVersion) || fileVersionInfo.ProductVersion == signature.ProductVersion;
        }

        private static bool CheckFileVersionIsValid(InstallationSignatureFile signature, FileVersionInfo fileVersionInfo)
        {
            return string.IsNullOrEmpty(signature.FileVersion) || fileVersionInfo.FileVersion == signature.FileVersion;
        }
    }
}
