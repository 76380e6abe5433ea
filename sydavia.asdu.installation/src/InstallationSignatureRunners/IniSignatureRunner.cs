/*
 * Decides whether one INI-based installation signature is met by reading the file and checking
 * that a key in a given section holds exactly the expected value. A missing file, a blank section,
 * key or value setting, a missing section or a missing key each give false. Any exception is
 * rethrown as InstallationSignatureException with the signature name.
 */
using System;
using System.IO;
using sydavia.asdu.common;
using sydavia.asdu.common.Interfaces;
using sydavia.asdu.common.Properties;
using sydavia.asdu.db.productmatrix.model;
using MadMilkman.Ini;

namespace sydavia.asdu.installation.InstallationSignatureRunners
{
    public class IniSignatureRunner : IInstallationSignatureRunner
    {
        private readonly InstallationSignatureIni _signature;

        public IniSignatureRunner(InstallationSignatureIni signature)
        {
            this._signature = signature;
        }

        public bool IsInstalled()
        {
            bool result = false;

            try
            {
                if (CheckPathIsValid(this._signature) && CheckValidParameters(this._signature))
                {
                    // Opened with FileShare.ReadWrite so the file can still be read while another
                    // process has it open for writing.
                    using (var fStream = File.Open(this._signature.Path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        var file = new IniFile();
                        file.Load(fStream);

                        if (file.Sections.Count > 0)
                        {
                            var section = file.Sections[this._signature.IniSection];

                            // The property pattern also covers a null section, so a missing
                            // section gives false instead of throwing.
                            if (section is {Keys.Count: > 0} && section.Keys.Contains(this._signature.IniName))
                            {
                                // Compared with ordinal string equality, so a value that differs
                                // only in case counts as not installed.
                                result = section.Keys[this._signature.IniName].Value == this._signature.IniValue;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Actually there could be others to handle, but wrap them silently into an exception
                throw new InstallationSignatureException(this._signature.Name + " " + Resources.SignatureValidationDefaultErrorMessage, ex);
            }

            return result;
        }

        private static bool CheckPathIsValid(InstallationSignatureIni signature)
        {
            return File.Exists(signature.Path);
        }

        private static bool CheckValidParameters(InstallationSignatureIni signature)
        {
            return !string.IsNullOrWhiteSpace(signature.IniSection) && !string.IsNullOrWhiteSpace(signature.IniName) && !string.IsNullOrWhiteSpace(signature.IniValue);
        }
    }
}
