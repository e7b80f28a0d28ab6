/*
 * Resolves a user name and password through KasperskyManager, which needs an email, a password and
 * a master password. These come from account settings or from the entry, and the entry can ask for
 * the password and the master password to be prompted separately. After initialization, the
 * credential is either chosen in a list dialog or looked up by an account id and credential id
 * pair. User cancels raise UserCancelConnectionException, which the catch filter lets through; a
 * missing credential returns false; other exceptions are logged, reported generically and return
 * false. InjectDynamicValue accepts both ids as one "account|credential" string.
 */
using System;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class CredentialKasperskyResolver : CredentialResolver
    {
        public CredentialKasperskyResolver(CredentialsConnection credentialsConnection) : base(credentialsConnection, CredentialResolveMode.Ask)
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

                CredentialsConnection cc = credConnection.Credentials;
                
                string email = null;
                string password = null;
                string masterPassword = null;

                // Account settings apply only when the entry asks for them and policy allows them.
                if (cc.KasperskyUseMyAccountSettings && !PolicyManager.Policy.DisableMyAccountSettings)
                {
                    // Only the email is checked; the stored password and master password are taken
                    // as they are, even if empty.
                    if (string.IsNullOrEmpty(DataSourceService.UserSettings.KasperskyEmail))
                    {
                        if (this.CredentialResolveMode != CredentialResolveMode.Ask) { return false; }
                        
                        if (!UIService.ShowKasperskyMyAccountSettings())
                        { 
                            throw new UserCancelConnectionException();
                        }
                    }
                    email = DataSourceService.UserSettings.KasperskyEmail;
                    password = DataSourceService.UserSettings.KasperskyPassword;
                    masterPassword = DataSourceService.UserSettings.KasperskyMasterPassword;
                }
                else
                {
                    email = cc.KasperskyEmail;
                    password = cc.KasperskyPassword;
                    masterPassword = cc.KasperskyMasterPassword;

                    // A prompted password replaces the stored one; empty input cancels the
                    // connection.
                    if (cc.KasperskyAlwaysPromptForPassword)
                    {
                        if (this.CredentialResolveMode != CredentialResolveMode.Ask) { return false; }
                        
                        password = UIService.ShowLoginPassword(BusinessResources.CredentialResolverConnectionType_KasperskyPasswordManager, ImageResources.CredentialKasperskyLarge);

                        if (string.IsNullOrEmpty(password))
                        {
                            throw new UserCancelConnectionException();
                        }
                    }
                    // A prompted master password replaces the stored one; empty input also
                    // cancels.
                    if (cc.KasperskyAlwaysPromptForMasterPassword)
                    {
                        masterPassword = UIService.ShowLoginPassword(BusinessResources.CredentialResolverConnectionType_KasperskyPasswordManager, ImageResources.CredentialKasperskyLarge, UIResources.lblMasterPassword);
                        if (string.IsNullOrEmpty(masterPassword))
                        {
                            throw new UserCancelConnectionException();
                        }
                    }
                }

                // If initialization fails, an error naming the resolver type is shown and the
                // connection is cancelled.
                if (!KasperskyManager.Initialize(email, password, masterPassword))
                {
                    UIManager.ShowErrorMessage(String.Format(MsgResources.UnableToRetrieveXCredentials, BusinessResources.CredentialResolverConnectionType_KasperskyPasswordManager));
                    throw new UserCancelConnectionException();
                }

                if (cc.KasperskyAlwaysPromptWithList)
                {
                    if (this.CredentialResolveMode != CredentialResolveMode.Ask) { return false; }
                    
                    var selectKasperskyPasswordManagerEntry = UIService.ShowSelectKasperskyPasswordManagerEntry();


                    // A cancelled dialog aborts the connection, while confirming with no selection
                    // only returns false.
                    if (selectKasperskyPasswordManagerEntry.Canceled)
                    {
                        throw new UserCancelConnectionException();
                    }
                    var selectedCredentials = selectKasperskyPasswordManagerEntry.SelectedCredentials;
                    if (selectedCredentials is null)
                    {
                        return false;
                    }

                    UserName = selectedCredentials.Username;
                    Password = selectedCredentials.Password;
                    
                    return true;
                }
                else
                {
                    // Both stored ids are needed for the lookup; a null result returns false with
                    // no message.
                    var credentials = KasperskyManager.GetCredential(cc.KasperskyAccountID, cc.KasperskyCredentialID);

                    if (credentials is null)
                    {
                        return false;
                    }

                    UserName = credentials.Username;
                    Password = credentials.Password;

                    return true;
                }
            }
            catch (Exception ex) when (!(ex is UserCancelConnectionException))
            {
                LogManager.LogDebug(ex);
                UIManager.ShowErrorMessage(MsgResources.AnUnexpectedErrorHasOccuredPleaseCheckTheExecutionLog);
                return false;
            }
        }

        public override bool HasPromptForCredentials(Connection connection)
        {
            if (!string.IsNullOrEmpty(connection.CredentialDynamicValue))
            {
                return false;
            }

            // Any one of the three prompt flags means the user will be asked, unless a dynamic
            // value is set.
            return credentialsConnection.KasperskyAlwaysPromptForPassword || credentialsConnection.KasperskyAlwaysPromptForMasterPassword || credentialsConnection.KasperskyAlwaysPromptWithList;
        }
        public override void InjectDynamicValue(CredentialsConnection credentialConnection, Connection owner, CredentialRepositoryDestination destination)
        {
            string kasperskyDynamicValue = GetCredentialDynamicValue(owner, destination);
            if (owner is null || credentialConnection is null || string.IsNullOrEmpty(kasperskyDynamicValue))
            {
                return;
            }
            
            if (string.IsNullOrWhiteSpace(kasperskyDynamicValue))
            {
                return;
            }

            // Splits on '|' and drops empty pieces. For example, "A|B" gives A and B, and "A||B"
            // also gives two parts. "A", "|B" or "A|B|C" give a count other than two and are
            // ignored.
            string[] kasperskyIDs = kasperskyDynamicValue.Split(new[] {'|'}, StringSplitOptions.RemoveEmptyEntries);

            if (kasperskyIDs.Length != 2)
            {
                return;
            }
            
            credentialConnection.KasperskyAccountID = kasperskyIDs[0];
            credentialConnection.KasperskyCredentialID = kasperskyIDs[1];
            // With both ids set, the list is disabled so Execute looks up that pair directly.
            credentialConnection.KasperskyAlwaysPromptWithList = false;
        }
    }
}
