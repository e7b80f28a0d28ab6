/*
 * Resolves a user name, domain and password from a password server repository. Execute builds an
 * RDMSConnectionDataSource from the entry's DPS settings, takes the server login from account
 * settings or from the entry, then finds the credential id either from a list dialog or from the
 * stored id and fetches its details. Unlike a plain false result, cancels, missing entries and
 * connection errors are raised as UserCancelConnectionException. False comes back only in None
 * mode or when a dialog would be needed outside Ask mode. InjectDynamicValue can supply the
 * credential id and disable the list.
 */
using System;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Business.Models.DPS;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class CredentialDPSResolver : CredentialResolver
    {
        public CredentialDPSResolver(CredentialsConnection credentialsConnection) : base(credentialsConnection, CredentialResolveMode.Ask)
        {
        }
        
        public override bool Execute(Connection credConnection, Connection owner, CredentialRepositoryDestination destination = CredentialRepositoryDestination.Connection)
        {
            if (this.CredentialResolveMode == CredentialResolveMode.None)
            {
                return false;
            }
            
            CredentialsConnection cc = credConnection.Credentials;

            // The repository id is stored as a string here; the list dialog parses it into a Guid.
            IRDMSConnectionDataSource dataSource = new RDMSConnectionDataSource()
            {
                Server = cc.DPSServer,
                UseAzureADAuthentication = cc.DPSUseAzureADAuthentication, 
                UseWindowsAuthentication = cc.DPSUseWindowsAuthentication,
                RepositoryID = cc.DPSRepositoryID,
                CanShowOffline = false
            };
            
            string username = null;
            string password = null;
            
            // Account settings are used whenever the entry asks for them, with no policy check.
            // The dialog opens if either the stored username or the stored password is empty.
            if (cc.DPSUseMyAccountSettings)
            {
                if (string.IsNullOrEmpty(DataSourceService.UserSettings.DPSUsername) || string.IsNullOrEmpty(DataSourceService.UserSettings.DPSPassword))
                {
                    if (this.CredentialResolveMode != CredentialResolveMode.Ask) { return false; }
                    
                    if (!UIService.ShowDPSMyAccountSettings())
                    {
                        // Closing the settings dialog without confirming aborts the connection.
                        throw new UserCancelConnectionException();
                    }
                }
                    
                username = DataSourceService.UserSettings.DPSUsername;
                password = DataSourceService.UserSettings.DPSPassword;
            }
            else
            {
                username = cc.DPSUsername;
                password = cc.DPSPassword;
            }

            dataSource.UserName = username;
            dataSource.Password = password;

            try
            {
                // Guid.Empty marks "no entry chosen yet"; list mode takes priority over a stored
                // id.
                Guid credentialId = Guid.Empty;
                if (cc.DPSAlwaysPromptWithList)
                {
                    if (this.CredentialResolveMode != CredentialResolveMode.Ask) { return false; }
                    
                    // Guid.Parse throws on a malformed repository id, and the catch below reports
                    // that as a connection error.
                    EntrySummary entry = UIService.SelectDpsEntry(dataSource, Guid.Parse(cc.DPSRepositoryID));
                    if (entry is null)
                    {
                        throw new UserCancelConnectionException();
                    }

                    credentialId = entry.Id;
                }
                else if (!string.IsNullOrEmpty(cc.DPSCredentialId))
                {
                    // A malformed stored id throws here and is reported through the same catch.
                    credentialId = Guid.Parse(cc.DPSCredentialId);
                }

                // Reached when list mode is off and no credential id is stored.
                if (credentialId == Guid.Empty)
                {
                    UIService.ShowErrorMessage(MsgResources.UnableToFindTheEntryInDPSPleaseMakeSureYourSettingsAreValid);
                    throw new UserCancelConnectionException();
                }
                
                // The lookup goes to the server with the login set above; a null result is
                // reported the same way as a missing id.
                CredentialEntryDetails result = dataSource.GetCredentialEntryDetails(credentialId);
                if (result is null)
                {
                    UIService.ShowErrorMessage(MsgResources.UnableToFindTheEntryInDPSPleaseMakeSureYourSettingsAreValid);
                    throw new UserCancelConnectionException();
                }

                UserName = result.UserName;
                Domain = result.Domain;
                Password = result.Password;

                return true;
            }
            catch (Exception ex) when (!ErrorService.IsException<UserCancelConnectionException>(ex))
            {
                LogManager.LogDebug(ex);
                UIService.ShowErrorMessage(MsgResources.UnableToConnectToDaldevelPasswordServer + "\r\n\r\n" + ex.Message);
                throw new UserCancelConnectionException();
            }
        }

        public override bool HasPromptForCredentials(Connection connection)
        {
            if (!string.IsNullOrEmpty(connection.CredentialDynamicValue))
            {
                return false;
            }

            // Only the list flag counts as a prompt, because the server login itself is never
            // prompted for.
            return credentialsConnection.DPSAlwaysPromptWithList;
        }
        /// <summary>
        /// Stores the dynamic value as the credential id and disables the list, so Execute goes
        /// straight to the lookup.
        /// </summary>
        public override void InjectDynamicValue(CredentialsConnection credentialConnection, Connection owner, CredentialRepositoryDestination destination)
        {
            string DPSCredentialId = GetCredentialDynamicValue(owner, destination);
            if (owner is null || credentialConnection is null || string.IsNullOrEmpty(DPSCredentialId))
            {
                return;
            }

            credentialConnection.DPSCredentialId = DPSCredentialId;
            credentialConnection.DPSAlwaysPromptWithList = false;
        }
    }
}
