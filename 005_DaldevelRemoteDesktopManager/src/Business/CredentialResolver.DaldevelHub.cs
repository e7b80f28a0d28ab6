/*
 * Resolves a host user name, domain and password from an entry kept in a hub vault. Execute picks
 * the hub username from account settings or from the entry, makes sure a hub client exists for
 * that server and username (logging in through the web if not), and loads the configured vault. It
 * then fetches the connection by stored entry id or by an entry picked in a list, and copies its
 * Host fields. Only a username is needed here, with no password. Any failure after login setup
 * ends as UserCancelConnectionException; false is returned only in None mode or when the settings
 * dialog would be needed outside Ask mode.
 */
using System;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Business
{
    using static Daldevel.RemoteDesktopManager.Kernel.Kernel;
    public class CredentialDaldevelHubResolver : CredentialResolver
    {
        public CredentialDaldevelHubResolver(CredentialsConnection credentialsConnection) : base(credentialsConnection, CredentialResolveMode.Ask)
        {
        }
        
        public override bool Execute(Connection credConnection, Connection owner, CredentialRepositoryDestination destination = CredentialRepositoryDestination.Connection)
        {
            if (this.CredentialResolveMode == CredentialResolveMode.None)
            {
                return false;
            }

            CredentialsConnection cc = credConnection.Credentials;
            
            string username;
            
            // Account settings apply only when the entry asks for them and policy allows them.
            if (cc.DaldevelHubUseMyAccountSettings && !PolicyManager.Policy.DisableMyAccountSettings)
            {
                if (string.IsNullOrEmpty(DataSourceService.UserSettings.HubUsername))
                {
                    if (this.CredentialResolveMode != CredentialResolveMode.Ask) { return false; }
                    
                    // Declining the settings dialog cancels the connection rather than returning
                    // false.
                    if (!UIService.ShowHubCredentialsMyAccountSettings())
                    {
                        throw new UserCancelConnectionException();
                    }
                }
                    
                username = DataSourceService.UserSettings.HubUsername;
            }
            else
            {
                username = cc.DaldevelHubUsername;
            }

            try
            {
                // With no existing client for this server and username, a web login runs first; if
                // it does not end logged in, the connection is cancelled.
                if (DaldevelHubCredentialManager.GetHubClient(cc.DaldevelHubServer, username) is null)
                {
                    var credentialAuthentication = new HubCredentialWebAuthentication(cc.DaldevelHubServer, username);
                    credentialAuthentication.Login();
                    if (!credentialAuthentication.IsLogged)
                    { 
                        throw new UserCancelConnectionException();
                    }
                }

                // The vault must exist before either lookup path; if it is missing, a message is
                // shown and the connection is cancelled.
                var vault = DaldevelHubCredentialManager.GetVault(cc.DaldevelHubServer, username, cc.DaldevelHubVaultID.ToGuid());
                if (vault is null)
                {
                    UIManager.ShowErrorMessage(MsgResources.UnableToFindRepositoryPleaseVerifyYourSettings);
                    throw new UserCancelConnectionException();
                }
                
                Connection connection;

                // Without list mode, the entry is fetched by the stored entry id within the
                // configured vault.
                if (!cc.DaldevelHubAlwaysPromptWithList)
                {
                    connection = DaldevelHubCredentialManager.GetConnection(cc.DaldevelHubServer, username, cc.DaldevelHubVaultID.ToGuid(), cc.DaldevelHubEntryID.ToGuid());
                }
                else
                {
                    // The dialog lists entries of the loaded vault, and the selected entry's ID is
                    // then fetched from the same vault id.
                    var selectHubEntry = UIService.ShowSelectDaldevelHubEntry(cc.DaldevelHubServer, username, vault);
                    if (selectHubEntry.Canceled)
                    {
                        throw new UserCancelConnectionException();
                    }
                    
                    connection = DaldevelHubCredentialManager.GetConnection(cc.DaldevelHubServer, username, cc.DaldevelHubVaultID.ToGuid(), selectHubEntry.SelectedEntry.ID);
                }
                
                // Covers a null result from either path.
                if (connection is null)
                {
                    UIManager.ShowMessage(MsgResources.UnableToRetrieveCredentialsPleaseCheckTheApplicationLogsForMoreInformation);
                    throw new UserCancelConnectionException();
                }

                UserName = connection.HostUserName;
                Domain = connection.HostDomain;
                Password = connection.HostPassword;
            }
            catch (Exception ex)
            {
                // The catch also takes the cancels thrown above, so every failure is logged at
                // debug level and leaves as a fresh UserCancelConnectionException.
                LogManager.LogDebug(ex);
                throw new UserCancelConnectionException();
            }

            return true;
        }

        public override bool HasPromptForCredentials(Connection connection)
        {
            if (!string.IsNullOrEmpty(connection.CredentialDynamicValue))
            {
                return false;
            }

            // Only the list flag counts as a prompt here.
            return credentialsConnection.DaldevelHubAlwaysPromptWithList;
        }

        public override void InjectDynamicValue(CredentialsConnection credentialConnection, Connection owner, CredentialRepositoryDestination destination)
        {
            string dynamicValue = GetCredentialDynamicValue(owner, destination);
            if (owner is null || credentialConnection is null || string.IsNullOrEmpty(dynamicValue))
            {
                return;
            }

            // The dynamic value becomes the entry id, and the list is disabled so Execute fetches
            // that entry directly.
            credentialConnection.DaldevelHubEntryID = dynamicValue;
            credentialConnection.DaldevelHubAlwaysPromptWithList = false;
        }
    }
}
