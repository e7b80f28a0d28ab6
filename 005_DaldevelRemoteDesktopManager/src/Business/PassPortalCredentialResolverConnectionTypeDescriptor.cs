/*
 * Describes the PassPortal credential type. BrowseDynamicValue takes login details from the entry,
 * or from the user's account settings when the entry asks for them, and opens a PassPortalReader
 * with them. After the reader's request step and its optional password-list prompt succeed, it
 * packs the returned record into a pipe-separated ID and a client-and-username description.
 */
using Daldevel.RemoteDesktopManager.Data;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    using Daldevel.RemoteDesktopManager.Kernel;
    public class PassPortalCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        public static readonly string ApplicationName = "PassPortal";

        public PassPortalCredentialResolverConnectionTypeDescriptor() : base(BusinessResources.CredentialResolverConnectionType_PassPortal, CredentialResolverConnectionType.PassPortal, SvgNames.PassPortal)
        {
        }

        public override CredentialCategory Category => CredentialCategory.TypePassword;

        public override CredentialDynamicParameterBrowseResult BrowseDynamicValue(Connection connection, Connection credentials, string credentialDynamicValue, string credentialDynamicDescription)
        {
            var credentialsConnection = credentials.Credentials;

            // The entry's values are loaded first and are replaced only in account-settings mode.
            var username = credentialsConnection.PassPortalUsername;
            var password = credentialsConnection.PassPortalPassword;
            
            if (credentialsConnection.PassPortalUseMyAccountSettings)
            {
                // A missing username or password in the account settings opens the dialog;
                // cancelling it fails the browse.
                if (string.IsNullOrEmpty(Kernel.DataSourceService.UserSettings.PassPortalUsername) ||
                        string.IsNullOrEmpty(Kernel.DataSourceService.UserSettings.PassPortalPassword))
                {
                    if (!Kernel.UIService.ShowPassPortalMyAccountSettings())
                        return new (false);
                }

                username = Kernel.DataSourceService.UserSettings.PassPortalUsername;
                password = Kernel.DataSourceService.UserSettings.PassPortalPassword;
            }

            // The using declaration disposes the reader on every return path of the method.
            using var reader = new PassPortalReader(credentialsConnection, username, password);

            if (!reader.CacheRequestUserResult())
            {
                return new(false);
            }

            // The list step runs only when the reader asks for it; if SetPassword(false) fails,
            // the browse ends.
            if (reader.PromptForPasswordList && !reader.SetPassword(false))
            {
                return new(false);
            }

            var answer = reader.GetPassPortalPassword();

            var description = $"{answer.ClientName}\\{answer.Username}";
            // Six fields are joined with '|'. For example, Id 12, Username admin, Description d,
            // ClientId 3, ClientName c1 and CredentialName s give "12|admin|d|3|c1|s", and the
            // description is "c1\admin".
            var id = $"{answer.Id}|{answer.Username}|{answer.Description}|{answer.ClientId}|{answer.ClientName}|{answer.CredentialName}";

            return new(true, id, description);
        }

        public override CredentialResolver CreateResolver(CredentialsConnection credentialsConnection)
        {
            return new CredentialPassPortalResolver(credentialsConnection);
        }

        public override bool SupportCredentialDynamicValue(Connection connection)
        {
            return connection.Credentials.CredentialType == CredentialResolverConnectionType.PassPortal &&
                   connection.Credentials.PassPortalPromptWithPasswordList;
        }
    }
}
