/*
 * Resolves a user name and password for a connection through BitwardenManager. Execute takes a
 * login email and password either from the user's account settings or from the credential entry,
 * prompting when the entry asks for it, then initializes BitwardenManager with them and the
 * entry's custom URL. The account is then either picked in a list dialog or matched by the stored
 * account id, and its values go into the inherited UserName and Password. A prompt that would be
 * needed outside Ask mode makes Execute return false. InjectDynamicValue lets a per-connection
 * dynamic value supply the account id and turns off the list prompt, which HasPromptForCredentials
 * takes into account.
 */
using System;
using System.Linq;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class CredentialBitwardenResolver : CredentialResolver
    {
        /// <summary>
        /// Passes Ask to the base class as the starting resolve mode.
        /// </summary>
        public CredentialBitwardenResolver(CredentialsConnection credentialsConnection) : base(credentialsConnection, CredentialResolveMode.Ask)
        {
        }

        /// <summary>
        /// Settings are read from credConnection.Credentials, not from the entry given to the
        /// constructor. Returns true only after UserName and Password are set; cancels, misses and
        /// exceptions inside the try all end as false.
        /// </summary>
        public override bool Execute(Connection credConnection, Connection owner, CredentialRepositoryDestination destination = CredentialRepositoryDestination.Connection)
        {
            try
            {
                if (CredentialResolveMode == CredentialResolveMode.None) { return false; }
                
                CredentialsConnection credentialConnection = credConnection.Credentials;
                string email = null;
                string password = null;

                // Account settings apply only when the entry asks for them and policy allows them;
                // otherwise the entry's own email and password are used.
                if (credentialConnection.BitwardenUseMyAccountSettings && !PolicyManager.Policy.DisableMyAccountSettings)
                {
                    // An empty stored username opens the settings dialog, and the values are read
                    // again below, so whatever the dialog saved is what gets used.
                    if (string.IsNullOrEmpty(DataSourceService.UserSettings.BitwardenUsername))
                    {
                        if (CredentialResolveMode != CredentialResolveMode.Ask) { return false; }
                        
                        if (!UIService.ShowBitwardenMyAccountSettings())
                        { 
                            return false;
                        }
                    }

                    email = DataSourceService.UserSettings.BitwardenUsername;
                    password = DataSourceService.UserSettings.BitwardenPassword;
                }
                else
                {
                    email = credentialConnection.BitwardenEmail;
                    password = credentialConnection.BitwardenPassword;

                    // A prompted password replaces the stored one, and empty or cancelled input
                    // stops resolution with false.
                    if (credentialConnection.BitwardenAlwaysPromptForPassword)
                    {
                        if (CredentialResolveMode != CredentialResolveMode.Ask) { return false; }

                        password = UIService.ShowLoginPassword(UIResources.gbBitwardenPassword, ImageResources.CredentialBitwardenLarge, null);

                        if (string.IsNullOrEmpty(password))
                        {
                            return false;
                        }
                    }
                }

                // If initialization fails, an error naming the resolver type is shown and no
                // account lookup is tried.
                if (!BitwardenManager.Initialize(email, password, credentialConnection.BitwardenCustomUrl))
                { 
                    UIService.ShowErrorMessage(string.Format(MsgResources.UnableToRetrieveXCredentials, BusinessResources.CredentialResolverConnectionType_Bitwarden));
                    return false;
                }

                // In list mode the stored account id is ignored and the user's choice wins; a
                // cancel or empty selection gives false.
                if (credentialConnection.BitwardenAlwaysPromptWithList)
                {
                    if (CredentialResolveMode != CredentialResolveMode.Ask) { return false; }
                    
                    var selectedAccount = UIService.ShowSelectBitwardenEntry();

                    if (selectedAccount.Canceled || selectedAccount.SelectedAccount == null)
                    {
                        return false;
                    }

                    var account = selectedAccount.SelectedAccount;
                    UserName = account.Username;
                    Password = account.Password;

                    return true;
                }
                else
                {
                    // Needs an exact Id match among the loaded accounts; no match returns false
                    // without a message.
                    var selectedAccount = BitwardenManager.GetAccounts().FirstOrDefault(x => x.Id == credentialConnection.BitwardenAccountId);

                    if (selectedAccount == null)
                    {
                        return false;
                    }

                    UserName = selectedAccount.Username;
                    Password = selectedAccount.Password;

                    return true;
                }
            }
            catch (Exception ex)
            {
                // Every exception in the body is logged at debug level and reported with a generic
                // message.
                LogManager.LogDebug(ex);
                UIService.ShowErrorMessage(MsgResources.AnUnexpectedErrorHasOccuredPleaseCheckTheExecutionLog);
                return false;
            }
        }

        /// <summary>
        /// A non-empty dynamic value means InjectDynamicValue will provide the account id, so no
        /// prompt is expected. Note that the flags are read from the constructor's entry, not from
        /// the connection argument.
        /// </summary>
        public override bool HasPromptForCredentials(Connection connection)
        {
            if (!string.IsNullOrEmpty(connection.CredentialDynamicValue))
            {
                return false;
            }

            return credentialsConnection.BitwardenAlwaysPromptForPassword || credentialsConnection.BitwardenAlwaysPromptWithList;
        }
        /// <summary>
        /// Writes into the given credentialConnection and does nothing when owner or the entry is
        /// null or the dynamic value is empty.
        /// </summary>
        public override void InjectDynamicValue(CredentialsConnection credentialConnection, Connection owner, CredentialRepositoryDestination destination)
        {
            string bitwardenAccountId = GetCredentialDynamicValue(owner, destination);
            if (owner is null || credentialConnection is null || string.IsNullOrEmpty(bitwardenAccountId))
            {
                return;
            }
            
            if (string.IsNullOrWhiteSpace(bitwardenAccountId))
            {
                return;
            }

            credentialConnection.BitwardenAccountId = bitwardenAccountId;
            // Turning off the list prompt sends Execute down the id-lookup branch with the
            // injected id.
            credentialConnection.BitwardenAlwaysPromptWithList = false;
        }
    }
}
