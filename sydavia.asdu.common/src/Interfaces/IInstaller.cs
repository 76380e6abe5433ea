/*
 * Installs one component version, optionally preferring unattended mode, and returns a boolean.
 */
namespace sydavia.asdu.common.Interfaces
{
    public interface IInstaller
    {
        bool Install(string componentId, string componentVersion, bool preferUnattendedMode);
    }
}
