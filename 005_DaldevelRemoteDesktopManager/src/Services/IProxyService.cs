/*
 * Service contract with one call, which applies proxy settings to a System.Net.WebRequest.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    using System.Net;

    public interface IProxyService : IService
    {
        void ApplyProxy(WebRequest request);
    }
}
