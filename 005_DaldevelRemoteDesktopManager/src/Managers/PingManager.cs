/*
 * Forwards two online checks to PingService and returns their boolean results. One takes an
 * IsOnlineParameter object and the other a URL string.
 */
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    static class PingManager
    {
        internal static bool IsOnline(IsOnlineParameter parameters)
        {
            return PingService.IsOnline(parameters);
        }

        internal static bool IsUrlOnline(string url)
        {
            return PingService.IsUrlOnline(url);
        }
    }
}
