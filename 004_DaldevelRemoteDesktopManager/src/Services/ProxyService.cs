/*
 * Applies proxy settings to a System.Net.WebRequest by handing the request object itself to
 * ProxyManager, which returns nothing.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;

namespace Daldevel.RemoteDesktopManager.Services
{
    public class ProxyService : IProxyService
    {
        public string ServiceName
        {
            get
            {
                return "ProxyService";
            }
        }

        public void ApplyProxy(System.Net.WebRequest request)
        {
            ProxyManager.ApplyProxy(request);
        }
    }
}
