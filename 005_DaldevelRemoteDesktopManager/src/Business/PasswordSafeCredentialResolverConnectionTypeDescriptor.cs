/*
 * Describes the Password Safe credential type. Resolution goes through
 * CredentialPasswordSafeResolver, and browsing is offered when the entry prompts for credentials.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    using Daldevel.RemoteDesktopManager.Kernel;
    public class PasswordSafeCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        public PasswordSafeCredentialResolverConnectionTypeDescriptor() : base(BusinessResources.CredentialResolverConnectionType_PasswordSafe, CredentialResolverConnectionType.PasswordSafe, SvgNames.PasswordSafe)
        {
        }

        public override CredentialCategory Category => CredentialCategory.TypePassword;

        public override CredentialResolver CreateResolver(CredentialsConnection credentialsConnection)
        {
            return new CredentialPasswordSafeResolver(credentialsConnection);
        }

        public override CredentialDynamicParameterBrowseResult BrowseDynamicValue(Connection connection, Connection credentials, string credentialDynamicValue, string credentialDynamicDescription)
        {
            // The picker gets the credentials of a copy made with Clone(true, false), not the
            // entry's own object. The CredentialDynamicParameter of its result is returned
            // unchanged.
            var clone = credentials.Clone(true, false).Credentials;
            return Kernel.UIService.SelectPasswordSafeEntry(clone).CredentialDynamicParameter;
        }

        public override bool SupportCredentialDynamicValue(Connection connection)
        {
            return connection.Credentials.CredentialType == CredentialResolverConnectionType.PasswordSafe && connection.Credentials.PromptForCredential;
        }
    }
}
