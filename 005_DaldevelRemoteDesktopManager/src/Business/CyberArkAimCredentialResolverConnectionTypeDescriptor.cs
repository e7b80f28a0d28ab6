/*
 * Describes the CyberArk AIM credential resolver type and places it in the Vault category. The
 * constructor turns off SupportCopyCredentials and sets IsExcludedFromFree. CreateResolver wraps
 * the given credentials connection in a CredentialCyberArkAimResolver.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
	public class CyberArkAimCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        public CyberArkAimCredentialResolverConnectionTypeDescriptor()
            : base(BusinessResources.CredentialResolverConnectionType_CyberArkAim, CredentialResolverConnectionType.CyberArkAim, Managers.SvgNames.CyberArkAim)
        {
            SupportCopyCredentials = false;
            IsExcludedFromFree = true;
        }

        public override CredentialCategory Category => CredentialCategory.Vault;

		public override CredentialResolver CreateResolver(CredentialsConnection credentialsConnection)
		{
			return new CredentialCyberArkAimResolver(credentialsConnection);
		}
	}
}
