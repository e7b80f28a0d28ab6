/*
 * Passes Azure AD initialization and log-out straight through to Kernel.AzureAuthService, handing
 * on every argument unchanged and keeping no state of its own, so any call-order rules are that
 * service's.
 */
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager;

namespace Daldevel.RemoteDesktopManager.Business.AzureAD
{
    using Daldevel.RemoteDesktopManager.Kernel;
    internal static class AzureAuthManager
    {
        internal static void Initialize(WebServerInfo wsi, string cachePath, bool alwaysPrompt, AzureInteractiveMode azureInteractiveMode)
        {
            Kernel.AzureAuthService.Initialize(wsi, cachePath, alwaysPrompt, azureInteractiveMode);
        }

        internal static void LogOut()
        {
            Kernel.AzureAuthService.LogOut();
        }
    }


}
