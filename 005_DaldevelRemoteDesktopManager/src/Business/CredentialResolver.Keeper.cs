/*
 * Resolves a login and password from a Keeper vault through KeeperManager.GetAccounts, which
 * returns a vault and its records for an email and password. The login comes from account settings
 * or from the entry, with an optional password prompt. The record is then chosen in a list dialog
 * or matched by the stored Uid. The outer catches let UserCancelConnectionException escape
 * unchanged and turn every other exception into a logged generic message and false.
 * InjectDynamicValue can supply the record Uid and disable the list.
 */
using System;
using System.Linq;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class CredentialKeeperResolver : CredentialResolver
    {
        /// <summary>
        /// Passes Ask to the base class as the starting resolve mode.
        /// </summary>
        public CredentialKeeperResolver(CredentialsConnection credentialsConnection) : base(credentialsConnection, CredentialResolveMode.Ask)
        {
        }

        public override bool Execute(Connection credConnection, Connection owner, CredentialRepositoryDestination destination = CredentialRepositoryDestination.Connection)
        {
            try
            {
                if (this.CredentialResolveMode == CredentialResolveMode.None)
                {
                    return false;
                }

                CredentialsConnection credentialConnection = credConnection.Credentials;
                string email = null;
                string password = null;

                if (credentialConnection.KeeperUseMyAccountSettings)
                {
                    // The settings dialog opens only when both the stored username and the stored
                    // password are empty; if only one is set, the values are used as they are.
                    if (string.IsNullOrEmpty(DataSourceService.UserSettings.KeeperUsername) && 
                        string.IsNullOrEmpty(DataSourceService.UserSettings.KeeperPassword))
                    {
                        if (this.CredentialResolveMode != CredentialResolveMode.Ask) { return false; }
                        
                        // Declining the settings dialog returns false rather than cancelling the
                        // connection.
                        if (!UIService.ShowKeeperMyAccountSettings())
                        { 
                            return false;
                        }
                    }

                    email = DataSourceService.UserSettings.KeeperUsername;
                    password = DataSourceService.UserSettings.KeeperPassword;
                }
                else
                {
                    email = credentialConnection.KeeperUsername;
                    password = credentialConnection.KeeperPassword;

                    if (credentialConnection.KeeperAlwaysPromptForPassword)
                    {
                        if (this.CredentialResolveMode != CredentialResolveMode.Ask) { return false; }
                        
                        // The prompted password replaces the stored one; empty input returns
                        // false.
                        password = UIService.ShowLoginPassword(BusinessResources.CredentialResolverConnectionType_KeeperEnterprise, null);

                        if (string.IsNullOrEmpty(password))
                        {
                            return false;
                        }
                    }
                }

                if (credentialConnection.KeeperAlwaysPromptWithList)
                {
                    KeeperSecurity.Vault.VaultOnline vault;
                    KeeperRecord[] accounts;
                    // In list mode, an exception from GetAccounts is absorbed and gives false with
                    // no log or message; a null vault or null records cancel instead.
                    try
                    {
                        (vault, accounts) = KeeperManager.GetAccounts(email, password);
                    }
                    catch (Exception)
                    {
                        return false;
                    }

                    if (vault is null || accounts is null)
                    {
                        throw new UserCancelConnectionException();
                    }

                    // This check comes after the vault is loaded, so the records are fetched even
                    // when the dialog will not be shown.
                    if (this.CredentialResolveMode != CredentialResolveMode.Ask) { return false; }
                    
                    var selectedAccount = UIService.ShowSelectKeeperEntry(vault, accounts, email, password);

                    // Both a cancel and confirming with no selection give false.
                    if (selectedAccount.Canceled || selectedAccount.SelectedEntry is null)
                    {
                        return false;
                    }

                    UserName = selectedAccount.SelectedEntry.Login;
                    Password = selectedAccount.SelectedEntry.Password;

                    return true;
                }
                else
                {
                    KeeperSecurity.Vault.VaultOnline vault;
                    KeeperRecord[] accounts;
                    // In id mode, an exception from GetAccounts becomes a cancel rather than
                    // false.
                    try
                    {
                        (vault, accounts) = KeeperManager.GetAccounts(email, password);
                    }
                    catch (Exception)
                    {
                        throw new UserCancelConnectionException();
                    }

                    if (vault is null || accounts is null)
                    {
                        throw new UserCancelConnectionException();
                    }
                    
                    // Needs an exact Uid match; no match returns false with no message.
                    var selectedAccount = accounts.FirstOrDefault(x => x.Uid == credentialConnection.KeeperAccountId);

                    if (selectedAccount is null)
                    {
                        return false;
                    }

                    UserName = selectedAccount.Login;
                    Password = selectedAccount.Password;

                    return true;
                }
            }
            catch (UserCancelConnectionException)
            {
                // Rethrows so the generic handler below does not turn cancels into false and an
                // error message.
                throw;
            }
            catch (Exception ex)
            {
                LogManager.LogDebug(ex);
                UIService.ShowErrorMessage(MsgResources.AnUnexpectedErrorHasOccuredPleaseCheckTheExecutionLog);
                return false;
            }
        }
        
        public override bool HasPromptForCredentials(Connection connection)
        {
            if (!string.IsNullOrEmpty(connection.CredentialDynamicValue))
            {
                return false;
            }

            // Either the password prompt or the list counts as a prompt when no dynamic value is
            // set.
            return credentialsConnection.KeeperAlwaysPromptForPassword || credentialsConnection.KeeperAlwaysPromptWithList;
        }
        
        public override void InjectDynamicValue(CredentialsConnection credentialConnection, Connection owner, CredentialRepositoryDestination destination)
        {
            string keeperAccountId = GetCredentialDynamicValue(owner, destination);
            if (owner is null || credentialConnection is null || string.IsNullOrEmpty(keeperAccountId))
            {
                return;
            }
            
            if (string.IsNullOrWhiteSpace(keeperAccountId))
            {
                return;
            }

            // The dynamic value becomes the record Uid, and the list is disabled so Execute takes
            // the Uid-match branch.
            credentialConnection.KeeperAccountId = keeperAccountId;
            credentialConnection.KeeperAlwaysPromptWithList = false;
        }
    }
}
