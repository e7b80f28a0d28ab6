/*
 * Passes a WebRequest to ProxyService.ApplyProxy. The request object itself is handed over, so any
 * changes the service makes to it are seen by the caller.
 */
using Daldevel.RemoteDesktopManager.Kernel;
using System.Net;

namespace Daldevel.RemoteDesktopManager.Managers
{
    static class ProxyManager
    {
        internal static void ApplyProxy(WebRequest request)
        {
            ProxyService.ApplyProxy(request);
        }
    }
}
