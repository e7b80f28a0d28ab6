/*
 * Describes the Zoho Vault credential type and lets the user pick an account as a dynamic value.
 * It derives from the web form filler base but overrides CreateResolver to return
 * CredentialZohoVaultResolver, so the inherited Application property is not passed on. Browsing
 * works on a variable-substituted copy of the credentials: it gets the password, opens the vault,
 * then shows the account dialog.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using PasswordManagerAccess.ZohoVault;

namespace Daldevel.RemoteDesktopManager.Business
{
    using Daldevel.RemoteDesktopManager.Kernel;
    public class ZohoVaultCredentialResolverConnectionTypeDescriptor : WebFormFillerCredentialResolverConnectionTypeDescriptor
    {
        public ZohoVaultCredentialResolverConnectionTypeDescriptor()
            : base(BusinessResources.CredentialResolverConnectionType_ZohoPassword, CredentialResolverConnectionType.ZohoVault, SvgNames.ZohoVault)
        {
        }

        public override CredentialDynamicParameterBrowseResult BrowseDynamicValue(Connection connection, Connection credentials, string credentialDynamicValue, string credentialDynamicDescription)
        {
            var connectionToValidate = SerializationManager.SaveObjectToString(credentials);
            connectionToValidate = VariableManager.ReplaceVariables(connectionToValidate, credentials, 0, true);
            credentials = SerializationManager.LoadObjectFromString<Connection>(connectionToValidate, true);

            // The stored password is used unless the entry always prompts for it. In that case the
            // login dialog supplies the password, and cancelling the dialog fails the browse.
            var password = credentials.Credentials.ZohoVaultPassword;

            if (credentials.Credentials.ZohoVaultAlwaysPromptForPassword)
            {
                var result = Kernel.UIService.ShowZohoLogin();

                if (result.Cancel)
                {
                    return new CredentialDynamicParameterBrowseResult(false);
                }

                password = result.Password;
            }

            // The vault must open with the username, password and passphrase before the selection
            // dialog appears. The dialog receives the same three values, and a failed open ends
            // the browse.
            if (!Kernel.ZohoVaultService.InitializeVault(credentials.Credentials.ZohoVaultUsername, password, credentials.Credentials.ZohoVaultPassphrase))
            {
                return new CredentialDynamicParameterBrowseResult(false);
            }

            var accountSelectionResult = Kernel.UIService.ShowSelectZohoVaulEntry(credentials.Credentials.ZohoVaultUsername, password, credentials.Credentials.ZohoVaultPassphrase);

            if (accountSelectionResult.Canceled)
            {
                return new CredentialDynamicParameterBrowseResult(false);
            }

            Account account = accountSelectionResult.Account;

            // A null account after a dialog that was not cancelled also fails; otherwise the
            // account ID and name are returned as the value and the description.
            if (account != null)
            {
                return new CredentialDynamicParameterBrowseResult(true, account.Id, account.Name);
            }

            return new CredentialDynamicParameterBrowseResult(false);
        }

        public override CredentialResolver CreateResolver(CredentialsConnection credentialsConnection)
        {
            return new CredentialZohoVaultResolver(credentialsConnection);
        }

        public override bool SupportCredentialDynamicValue(Connection connection)
        {
            return connection.Credentials.CredentialType == CredentialResolverConnectionType.ZohoVault && connection.Credentials.ZohoVaultAlwaysPromptWithList;
        }
    }
}
