/*
 * Describes the private-key credential type. It creates CredentialPrivateKeyResolver, clears
 * IsExcludedFromFree, sets IsGeneral, and takes browsing and dynamic-value support from the base
 * class.
 */
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class PrivateKeyCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        public PrivateKeyCredentialResolverConnectionTypeDescriptor()
            : base(BusinessResources.CredentialResolverConnectionType_PrivateKey, CredentialResolverConnectionType.PrivateKey, Managers.SvgNames.PrivateKey)
        {
            IsExcludedFromFree = false;
            IsGeneral = true;
        }

        public override CredentialResolver CreateResolver(CredentialsConnection credentialsConnection)
        {
            return new CredentialPrivateKeyResolver(credentialsConnection);
        }
    }
}
