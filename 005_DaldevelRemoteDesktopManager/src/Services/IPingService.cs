/*
 * Service contract for reachability: online checks for a parameter object or a URL, resolving a
 * host to an IP, a local IP string, and a wake-up call for a Connection.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    using Daldevel.RemoteDesktopManager.Business;

    public interface IPingService : IService
    {
        string LocalIP { get; }

        bool IsOnline(IsOnlineParameter parameters);

        bool IsUrlOnline(string url);

        string ResolveHostIP(string host);

        bool WakeUp(Connection connection);
    }
}
