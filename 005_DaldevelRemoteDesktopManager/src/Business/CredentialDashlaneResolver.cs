/*
 * Resolves a connection's username and password from a Dashlane vault. Execute takes the login
 * either from the user's own Dashlane settings, prompting once if any of the three is empty, or
 * from the entry's own Dashlane fields. It then opens the vault and finds the account by a stored
 * account ID or by a pick list. The account's username and password are stored on the base
 * resolver. InjectDynamicValue writes a one-part dynamic value into the account ID field, so a
 * later Execute looks that account up directly instead of prompting.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    using System;
    using System.Linq;
    using global::RemoteDesktopManager.AddOn; 
    using Daldevel.RemoteDesktopManager.Managers;
    using Daldevel.RemoteDesktopManager.Properties;
    using Daldevel.RemoteDesktopManager.Kernel;
    using PasswordManagerAccess.Dashlane;

    public class CredentialDashlaneResolver : CredentialResolver
    {
        public CredentialDashlaneResolver(CredentialsConnection credentialsConnection)
            : base(credentialsConnection, Daldevel.RemoteDesktopManager.CredentialResolveMode.Forced)
        {
        }

        public override bool Execute(Connection credConnection, Connection owner, Daldevel.RemoteDesktopManager.CredentialRepositoryDestination destination)
        {
            // Mode None stops resolution before any settings are read or the vault is opened.
            if (this.CredentialResolveMode == Daldevel.RemoteDesktopManager.CredentialResolveMode.None)
            {
                return false;
            }

            var credInfo = credConnection.Credentials;
            string user;
            string password;
            string uki;

            if (credInfo.DashlaneUseMyAccountSettings)
            {
                if (string.IsNullOrEmpty(DataSourceService.UserSettings.DashlaneUsername)
                    || string.IsNullOrEmpty(DataSourceService.UserSettings.DashlanePassword)
                    || string.IsNullOrEmpty(DataSourceService.UserSettings.DashlaneUki))
                {
                    // If the settings dialog returns false, resolution stops. Otherwise the values
                    // are read again below, even if still empty, and the check on user and
                    // password catches what is missing.
                    if (!UIService.ShowDashlaneMyAccountSettings())
                    {
                        return false;
                    }
                }

                user = DataSourceService.UserSettings.DashlaneUsername;
                password = DataSourceService.UserSettings.DashlanePassword;
                uki = DataSourceService.UserSettings.DashlaneUki;
            }
            else
            {
                user = credInfo.DashlaneUsername;
                password = credInfo.DashlanePassword;
                uki = credInfo.DashlaneUKI;
            }

            // The uki value is not checked here, so an empty one is passed on to Vault.Open.
            if (string.IsNullOrEmpty(user) || string.IsNullOrEmpty(password))
            {
                UIService.ShowErrorMessage(MsgResources.TheUsernameAndPasswordAreRequired);
                return false;
            }

            // Any exception from opening the vault or reading the account is caught and reported
            // only as false.
            try
            {
                var vault = Vault.Open(user, password, uki, new DashlaneUI());

                Account account = null;

                if (credInfo.DashlaneAlwaysPromptWithList)
                {
                    // The pick list needs the user, so it is shown only in Forced mode. In any
                    // other mode this path returns false without an account.
                    if (this.CredentialResolveMode != Daldevel.RemoteDesktopManager.CredentialResolveMode.Forced)
                    {
                        return false;
                    }

                    account = UIService.SelectDashlaneEntry(vault);
                }
                else
                {
                    if (string.IsNullOrEmpty(credInfo.DashlaneAccountID))
                    {
                        ShowErrorMessage(MsgResources.TheAccountIDIsInvalid);
                        return false;
                    }

                    account = DashlaneHelper.GetAccount(vault, credInfo.DashlaneAccountID);
                }

                // A null account comes from a cancelled pick list or from an ID that matches no
                // entry.
                if (account == null)
                {
                    return false;
                }

                base.UserName = account.Username;
                base.Password = account.Password;

                return true;
            }
            catch
            {
                return false;
            }
        }

        public override bool HasPromptForCredentials(Connection connection)
        {
            // When a dynamic value is already set, no prompt is reported for this connection.
            if (!string.IsNullOrEmpty(connection.CredentialDynamicValue))
            {
                return false;
            }

            return credentialsConnection.PromptForPassword || credentialsConnection.PassPortalPromptForOrganizationPassphrase || credentialsConnection.PassPortalPromptWithPasswordList;
        }

        public override void InjectDynamicValue(CredentialsConnection credentialConnection, Connection owner, CredentialRepositoryDestination destination)
        {
            string dynamicValue = GetCredentialDynamicValue(owner, destination);

            if (owner == null || credentialConnection == null || String.IsNullOrEmpty(dynamicValue))
            {
                return;
            }

            // The value must be exactly one pipe-separated part. For example, "abc" gives entryID
            // "abc", while "a|b" splits into two parts and nothing is changed.
            var parts = dynamicValue.Split('|');

            if (parts.Count() != 1)
            {
                return;
            }

            string entryID = parts[0];

            // Clearing both prompt flags sends the next Execute down the account-ID path instead
            // of the pick list.
            credentialConnection.DashlaneAccountID = entryID;
            credentialConnection.PromptForCredential = false;
            credentialConnection.DashlaneAlwaysPromptWithList = false;
        }
    }
}
