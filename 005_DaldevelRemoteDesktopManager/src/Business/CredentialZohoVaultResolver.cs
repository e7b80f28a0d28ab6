/*
 * Resolves a user name and password from a Zoho Vault account. Execute first settles the vault
 * password, from storage or from a login dialog, and initializes the vault service with it. It
 * then picks the account either from a selection list or by the stored account ID, and copies its
 * credentials into the inherited UserName and Password. Any exception is logged and reported and
 * becomes false instead of propagating. InjectDynamicValue stores an account ID and disables the
 * list, steering Execute to the ID lookup.
 */
using PasswordManagerAccess.ZohoVault;
using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    using Daldevel.RemoteDesktopManager.Kernel;
    using Daldevel.RemoteDesktopManager.Services;
    using Daldevel.RemoteDesktopManager.Managers;
    using Daldevel.RemoteDesktopManager.Properties;

    public class CredentialZohoVaultResolver : CredentialResolver
    {
        public CredentialZohoVaultResolver(CredentialsConnection credentialsConnection) : base(credentialsConnection, CredentialResolveMode.Prompt)
        { }

        public override bool Execute(Connection credConnection, Connection owner, CredentialRepositoryDestination destination = CredentialRepositoryDestination.Connection)
        {
            try
            {
                CredentialsConnection credentialConnection = credConnection.Credentials;

                //First step is to get the password
                string password = credentialConnection.ZohoVaultPassword;
                // When prompting is on, the typed password replaces the stored one for both
                // initialization and the list dialog; cancelling returns false without a message.
                if (credentialConnection.ZohoVaultAlwaysPromptForPassword)
                {
                    IZohoLoginResult dialogResult = Kernel.UIService.ShowZohoLogin();
                    if (dialogResult.Cancel)
                        return false;

                    password = dialogResult.Password;
                }

                // The vault must initialize before either lookup path; a failure returns false
                // without any message shown from here.
                if (!Kernel.ZohoVaultService.InitializeVault(
                    credentialConnection.ZohoVaultUsername,
                    password,
                    credentialConnection.ZohoVaultPassphrase))
                    return false;

                Account account;

                if (credentialConnection.ZohoVaultAlwaysPromptWithList)
                {
                    // The list dialog gets the same user name, password and passphrase used for
                    // initialization, including a password typed at the prompt.
                    var selectedEntry = Kernel.UIService.ShowSelectZohoVaulEntry(
                    credentialConnection.ZohoVaultUsername,
                    password,
                    credentialConnection.ZohoVaultPassphrase);

                    if (selectedEntry.Canceled)
                        return false;
                    account = selectedEntry.Account;
                }
                else
                {
                    account = Kernel.ZohoVaultService.GetAccount(credentialConnection.ZohoVaultAccountID);
                }

                // A null account from either path, a selection with no account or an ID no longer
                // found, is logged with the stored account name and reported as a possibly deleted
                // entry.
                if (account == null)
                {
                    LogManager.LogSilentError($"Unable to find account information in Zoho Vault : {credentialConnection.ZohoVaultAccountName}", true);
                    ShowMessage(MsgResources.UnableToLoadZohoVaultEntryHasItBeenDeleted);
                    return false;
                }

                UserName = account.Username;
                Password = account.Password;

                return true;

            }
            catch (Exception ex)
            {
                // The user sees a generic message, while the exception details go only to the log.
                ShowErrorMessage(MsgResources.AnUnexpectedErrorHasOccuredPleaseCheckTheExecutionLog);
                LogManager.LogSilentErrorWithoutErrorHandling(ex);
                return false;
            }
        }

        public override bool HasPromptForCredentials(Connection connection)
        {
            if (!string.IsNullOrEmpty(connection.CredentialDynamicValue))
            {
                return false;
            }
            // Either prompt flag makes Execute interactive, unless a dynamic value is present.
            return (credentialsConnection.ZohoVaultAlwaysPromptForPassword || credentialsConnection.ZohoVaultAlwaysPromptWithList);
        }

        public override void InjectDynamicValue(CredentialsConnection credentialConnection, Connection owner, CredentialRepositoryDestination destination)
        {
            var credentialId = GetCredentialDynamicValue(owner, destination);
            if (owner == null || credentialConnection == null || string.IsNullOrEmpty(credentialId))
            {
                return;
            }

            credentialConnection.ZohoVaultAccountID = credentialId;
            credentialConnection.ZohoVaultAlwaysPromptWithList = false;
        }
    }
}
