/*
 * Starts the tray application for the logged-on user.
 */
namespace sydavia.asdu.common.Interfaces
{
    /// <summary>
    /// Starts programs for the logged-on user on behalf of the service.
    /// </summary>
    public interface IShellHelper
    {
        void StartSysTrayApplication();
    }
}
