using System;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The security providers a data source can encrypt its entries with, found by name.
    /// </summary>
    public static class SecurityProviderManager
    {
        public static ISecurityProvider[] Providers => new ISecurityProvider[]
        {
            new NoSecurityProvider(),
            new SharedPasswordSecurityProvider(),
            new SharedPasswordSecurityProviderLegacy()
        };

        /// <summary>
        /// A new provider of that name; null for an unknown name.
        /// </summary>
        public static ISecurityProvider CreateSecurityProvider(string securityProviderName)
        {
            return Providers.FirstOrDefault(p => string.Equals(p.Name, securityProviderName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// A data source with no provider name stores its entries unencrypted.
        /// </summary>
        public static ISecurityProvider FindSecurityProvider(string securityProviderName)
        {
            return string.IsNullOrEmpty(securityProviderName) ? new NoSecurityProvider() : CreateSecurityProvider(securityProviderName);
        }
    }
}
