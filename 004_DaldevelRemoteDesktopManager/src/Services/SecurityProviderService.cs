/*
 * Service wrapper that reads the provider list from SecurityProviderManager on each access and
 * hands creation of a provider, looked up by name, to the same manager.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Services
{
    public class SecurityProviderService : ISecurityProviderService
    {
        public ISecurityProvider[] Providers => SecurityProviderManager.Providers;
        public string ServiceName => "SecurityProviderService";
        public ISecurityProvider CreateSecurityProvider(string securityProviderName)
        {
            return SecurityProviderManager.CreateSecurityProvider(securityProviderName);
        }
    }
}
