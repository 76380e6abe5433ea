/*
 * Reports through IsInstalled whether the checked installation is present.
 */
namespace sydavia.asdu.common.Interfaces
{
    public interface IInstallationSignatureRunner
    {
        bool IsInstalled();
    }
}
