/*
 * Picks the runner for a signature by its concrete type: file, INI and registry signatures each
 * get their matching runner.
 */
namespace sydavia.asdu.installation.InstallationSignatureRunners
{
  using common.Interfaces;

  using db.productmatrix.model;

  public static class SignatureRunnerFactory
  {
    public static IInstallationSignatureRunner GetRunner(this InstallationSignature signature)
    {
      switch (signature)
      {
        case InstallationSignatureFile file:

          return new FileSignatureRunner(file);

        case InstallationSignatureIni ini:

          return new IniSignatureRunner(ini);

        case InstallationSignatureRegistry registry:

          return new RegistrySignatureRunner(registry);

        // Any other signature type yields null, so the result can be null.
        default: return null;
      }
    }
  }
}
