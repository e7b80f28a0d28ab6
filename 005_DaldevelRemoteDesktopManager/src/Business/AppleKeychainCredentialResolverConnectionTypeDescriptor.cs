/*
 * Describes the Apple Keychain credential resolver connection type. The base constructor receives
 * its localized display name, enum value and SVG icon name, and CreateResolver wraps the given
 * credentials connection in an AppleKeychainCredentialResolver.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class AppleKeychainCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        public AppleKeychainCredentialResolverConnectionTypeDescriptor()
            : base(BusinessResources.CredentialResolverConnectionType_AppleKeychain, CredentialResolverConnectionType.AppleKeychain, Managers.SvgNames.AppleKeychain)
        {
        }

        public override CredentialResolver CreateResolver(CredentialsConnection credentialsConnection)
        {
            return new AppleKeychainCredentialResolver(credentialsConnection);
        }
    }
}
