/*
 * Describes the Windows Vault credential type by name, type and icon only; resolver creation and
 * browsing behave as in the base class.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;


namespace Daldevel.RemoteDesktopManager.Business
{
    public class WindowsVaultCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        public WindowsVaultCredentialResolverConnectionTypeDescriptor()
            : base(BusinessResources.CredentialResolverConnectionType_WindowsVault, CredentialResolverConnectionType.WindowsVault, SvgNames.WindowsCredentialManager)
        {
        }
    }
}
