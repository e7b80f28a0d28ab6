/*
 * Describes a credential type that browses a vault through the PasswordManagerAccess Dashlane
 * client. BrowseDynamicValue gathers username, password and uki from the user's account settings
 * or from the entry, then opens the vault. It either lets the user pick an entry or looks one up
 * by the stored account ID, and returns that account's ID and name. Every failure after the
 * credential checks, including any exception, becomes a failed result with no message.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using PasswordManagerAccess.Dashlane;
using Ui = PasswordManagerAccess.Dashlane.Ui;

namespace Daldevel.RemoteDesktopManager.Business
{
    using Daldevel.RemoteDesktopManager.Kernel;
    public class DashlaneCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        public DashlaneCredentialResolverConnectionTypeDescriptor() : base(BusinessResources.CredentialResolverConnectionType_Dashlane, CredentialResolverConnectionType.Dashlane, SvgNames.Dashlane)
        {
        }
        
        public override CredentialDynamicParameterBrowseResult BrowseDynamicValue(Connection connection, Connection credentials, string credentialDynamicValue, string credentialDynamicDescription)
        {
            var credentialsConnection = credentials.Credentials;

            string username;
            string password;
            string uki;

            if (credentialsConnection.DashlaneUseMyAccountSettings)
            {
                // In account-settings mode all three values must be non-empty or the settings
                // dialog opens; cancelling it fails the browse. The values are re-read afterwards,
                // so a dialog closed with blank fields still meets the check below.
                if (    string.IsNullOrEmpty(Kernel.DataSourceService.UserSettings.DashlaneUsername) ||
                        string.IsNullOrEmpty(Kernel.DataSourceService.UserSettings.DashlanePassword) ||
                        string.IsNullOrEmpty(Kernel.DataSourceService.UserSettings.DashlaneUki))
                {
                    if (!Kernel.UIService.ShowDashlaneMyAccountSettings())
                        return new (false, null, null);
                }

                username = Kernel.DataSourceService.UserSettings.DashlaneUsername;
                password = Kernel.DataSourceService.UserSettings.DashlanePassword;
                uki = Kernel.DataSourceService.UserSettings.DashlaneUki;
            }
            else
            {
                username = credentialsConnection.DashlaneUsername;
                password = credentialsConnection.DashlanePassword;
                uki = credentialsConnection.DashlaneUKI;
            }

            // Only username and password are required here; an empty uki is passed to Vault.Open
            // as is.
            if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
            {
                Kernel.UIService.ShowErrorMessage(MsgResources.TheUsernameAndPasswordAreRequired);
                return new(false, null, null);
            }

            try
            {
                var vault = Vault.Open(username, password, uki, new DashlaneUI());

                Account account;

                // With the always-prompt flag the user chooses from the open vault; otherwise
                // DashlaneHelper finds the account by the entry's DashlaneAccountID.
                if (credentialsConnection.DashlaneAlwaysPromptWithList)
                {
                    account = Kernel.UIService.SelectDashlaneEntry(vault);
                    
                }
                else
                {
                    account = DashlaneHelper.GetAccount(vault, credentialsConnection.DashlaneAccountID);
                }

                // A cancelled selection and an ID that matches nothing both end here with a failed
                // result.
                if (account == null)
                {
                    return new (false, null, null);
                }

                var description = $"{account.Name}";
                var id = $"{account.Id}";
                
                return new (true, id, description);
            }
            catch
            {
                return new(false, null, null);
            }
        }

        public override CredentialResolver CreateResolver(CredentialsConnection credentialsConnection)
        {
            return new CredentialDashlaneResolver(credentialsConnection);
        }

        public override bool SupportCredentialDynamicValue(Connection connection)
        {
            // Browsing is offered only for entries of this type that always prompt with the list.
            return connection.Credentials.CredentialType == CredentialResolverConnectionType.Dashlane && connection.Credentials.DashlaneAlwaysPromptWithList;
        }
    }
}
