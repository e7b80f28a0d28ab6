/*
 * Describes the Secret Server credential type. It creates CredentialSecretServerResolver and lets
 * the user pick a secret whose ID and name become a dynamic value. Browsing is offered when
 * prompting is on or when neither a secret ID nor a filter is set.
 */
using Daldevel.RemoteDesktopManager.Business.SecretServer;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;

namespace Daldevel.RemoteDesktopManager.Business
{
    using Daldevel.RemoteDesktopManager.Kernel;
    public class SecretServerCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        public static readonly string ApplicationName = "SecretServer";

        public SecretServerCredentialResolverConnectionTypeDescriptor()
            : base(BusinessResources.CredentialResolverConnectionType_SecretServer, CredentialResolverConnectionType.SecretServer, SvgNames.SecretServer)
        {
        }

        public override CredentialResolver CreateResolver(CredentialsConnection credentialsConnection)
        {
            return new CredentialSecretServerResolver(credentialsConnection);
        }

        public override CredentialDynamicParameterBrowseResult BrowseDynamicValue(Connection connection, Connection credentials, string credentialDynamicValue, string credentialDynamicDescription)
        {
            // Browsing uses a fresh CredentialsConnection holding only the web URL, organization,
            // domain and username, so no other stored settings reach the selection dialog.
            // Variables are expanded in the domain and username, while the URL and organization
            // are copied as they are.
            CredentialsConnection creds = new CredentialsConnection();
            creds.SecretServerWebUrl = credentials.Credentials.SecretServerWebUrl;
            creds.SecretServerOrganization = credentials.Credentials.SecretServerOrganization;
            creds.SecretServerDomain = VariableManager.ExpandVariables(credentials.Credentials.SecretServerDomain);
            creds.SecretServerUsername = VariableManager.ExpandVariables(credentials.Credentials.SecretServerUsername);

            SecretServerEntry selected = Kernel.UIService.ShowSelectSecretServerEntry(creds, null);

            // A null selection from the dialog means cancel; otherwise the secret ID is returned
            // in its string form.
            if (selected != null)
            {
                return new CredentialDynamicParameterBrowseResult(true, selected.SecretId.ToString(), selected.SecretName);
            }

            return new CredentialDynamicParameterBrowseResult(false);
        }

        public override bool SupportCredentialDynamicValue(Connection connection)
        {
            return connection.Credentials.CredentialType == CredentialResolverConnectionType.SecretServer &&
                (connection.Credentials.PromptForCredential || (string.IsNullOrEmpty(connection.Credentials.SecretServerSecretId) && string.IsNullOrEmpty(connection.Credentials.SecretServerFilter)));
        }
    }
}
