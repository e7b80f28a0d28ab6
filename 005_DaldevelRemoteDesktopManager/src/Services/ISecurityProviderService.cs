/*
 * Service contract that lists ISecurityProvider instances and creates one from a provider name
 * string.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    using Daldevel.RemoteDesktopManager;
    using Daldevel.RemoteDesktopManager.Business;

    public interface ISecurityProviderService : IService
    {
        ISecurityProvider[] Providers { get; }

        ISecurityProvider CreateSecurityProvider(string securityProviderName);
    }
}
