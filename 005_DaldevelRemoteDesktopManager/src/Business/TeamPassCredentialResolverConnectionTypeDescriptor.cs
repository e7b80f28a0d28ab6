/*
 * Describes the TeamPass credential type. It creates CredentialTeamPassResolver and lets the user
 * pick an account from a selection dialog as a dynamic value. This is offered only when the entry
 * is set to always prompt with a list.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    using Daldevel.RemoteDesktopManager.Kernel;
    public class TeamPassCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        public TeamPassCredentialResolverConnectionTypeDescriptor()
            : base(BusinessResources.CredentialResolverConnectionType_TeamPass, CredentialResolverConnectionType.TeamPass, SvgNames.Teampass)
        {
        }

        public override CredentialDynamicParameterBrowseResult BrowseDynamicValue(Connection connection, Connection credentials, string credentialDynamicValue, string credentialDynamicDescription)
        {
            // With the personal-credential option, the API key comes from the user's own settings
            // rather than the entry. The host and username always come from the entry, and the
            // flag is also passed to the dialog.
            var apiKey = credentials.Credentials.TeamPassUsePersonalCredential ?  Kernel.DataSourceService.UserSettings.TeamPassApiKey : credentials.Credentials.TeamPassApiKey;

            var result = Kernel.UIService.ShowTeamPassCredentialsSelection(credentials.Credentials.TeamPassHost, apiKey, credentials.Credentials.TeamPassUsername, credentials.Credentials.TeamPassUsePersonalCredential);

            // A cancelled dialog fails the browse; otherwise the account ID and name are returned.
            if (!result.Cancel)
            {
                return new CredentialDynamicParameterBrowseResult(true, result.AccountID, result.AccountName);
            }
            return new CredentialDynamicParameterBrowseResult(false);
        }

        public override CredentialResolver CreateResolver(CredentialsConnection credentialsConnection)
        {
            return new CredentialTeamPassResolver(credentialsConnection);
        }

        public override bool SupportCredentialDynamicValue(Connection connection)
        {
            return connection.Credentials.CredentialType == CredentialResolverConnectionType.TeamPass && connection.Credentials.TeamPassAlwaysPromptWithList;
        }
    }
}
