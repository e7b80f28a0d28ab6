/*
 * Service contract that returns IPv4 addresses as strings, either for a named network interface or
 * for the primary one.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    public interface INetworkService : IService
    {
        string GetIPv4Address(string networkInterface);

        string GetPrimaryIPv4Address();

        string GetPrimaryNetworkInterface();
    }
}
