/*
 * Registers the Password Vault Manager credential type only as a deprecated entry in the Password
 * category. Its CreateResolver returns null, so this type provides no resolver.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class PasswordVaultManagerCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        public static readonly string ApplicationFileName = "Password Vault Manager.app";
        public static readonly string ApplicationName = "Password Vault Manager";

        public PasswordVaultManagerCredentialResolverConnectionTypeDescriptor()
            : base(BusinessResources.CredentialResolverConnectionType_PasswordVaultManager, CredentialResolverConnectionType.PasswordVaultManager, SvgNames.Vault)
        {
            IsDeprecated = true;
        }

        public override CredentialCategory Category
        {
            get
            {
                return CredentialCategory.Password;
            }
        }

        /// <summary>
        /// Any caller that uses this result gets null rather than a resolver object.
        /// </summary>
        public override CredentialResolver CreateResolver(CredentialsConnection credentialsConnection)
        {
            return null;
        }

    }
}
