/*
 * Describes the True Key credential type. It creates CredentialTrueKeyResolver and lets the user
 * pick an account whose ID and name become a dynamic value. Browsing is offered only when the
 * entry always prompts with a list. It first makes a variable-substituted copy of the credentials
 * and gives that copy to the selection dialog.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;

namespace Daldevel.RemoteDesktopManager.Business
{
    using Daldevel.RemoteDesktopManager.Kernel;
    public class TrueKeyCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        public TrueKeyCredentialResolverConnectionTypeDescriptor()
            : base(BusinessResources.CredentialResolverConnectionType_TrueKey, CredentialResolverConnectionType.TrueKey, SvgNames.TrueKey)
        {
        }

        public override CredentialDynamicParameterBrowseResult BrowseDynamicValue(Connection connection, Connection credentials, string credentialDynamicValue, string credentialDynamicDescription)
        {
            // Serializing, replacing variables in the text and deserializing yields a separate
            // Connection with variables filled in. This method never writes to the caller's
            // credentials object.
            var connectionToValidate = SerializationManager.SaveObjectToString(credentials);
            connectionToValidate = VariableManager.ReplaceVariables(connectionToValidate, credentials, 0, true);
            credentials = SerializationManager.LoadObjectFromString<Connection>(connectionToValidate, true);

            var result = Kernel.UIService.ShowSelectTrueKeyEntry(credentials.Credentials);

            if (result.Canceled)
            {
                return new CredentialDynamicParameterBrowseResult(false);
            }

            // A dialog that closes without a cancel but with no account selected also fails the
            // browse.
            if (result.SelectedAccount == null)
            {
                return new CredentialDynamicParameterBrowseResult(false);
            }
            var success = true;
            var id = result.SelectedAccount.Id;
            return new CredentialDynamicParameterBrowseResult(success, id.ToString(), result.SelectedAccount.Name);
        }

        public override CredentialResolver CreateResolver(CredentialsConnection credentialsConnection)
        {
            return new CredentialTrueKeyResolver(credentialsConnection);
        }

        public override bool SupportCredentialDynamicValue(Connection connection)
        {
            return connection.Credentials.CredentialType == CredentialResolverConnectionType.TrueKey && connection.Credentials.TrueKeyAlwaysPromptWithList;
        }
    }
}
