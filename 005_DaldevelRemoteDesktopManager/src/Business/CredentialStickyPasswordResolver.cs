/*
 * Reads a credential from a Sticky Password account through Kernel.StickyPasswordService, which
 * must be initialized with the master user name and password before accounts are read. The master
 * password comes from the stored settings or a login prompt. The account ID and credential user
 * name come from the stored settings, a picker, or a dynamic value injected beforehand. Execute
 * then scans the account's credentials for that user name and copies the first match. Any
 * exception is logged and reported as a failure.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using PasswordManagerAccess.StickyPassword;
using System;
using System.Linq;

namespace Daldevel.RemoteDesktopManager.Business
{
    using Daldevel.RemoteDesktopManager.Kernel;
    public class CredentialStickyPasswordResolver : CredentialResolver
    {
        public CredentialStickyPasswordResolver(CredentialsConnection credentialsConnection) : base(credentialsConnection, CredentialResolveMode.Auto)
        {
        }

        public override bool Execute(Connection credConnection, Connection owner, CredentialRepositoryDestination destination = CredentialRepositoryDestination.Connection)
        {
            try
            {
                var currentconnection = credConnection.Credentials;
                string password = currentconnection.StickyPasswordPassword;
                long accountId;
                string usernameCredential;
                PasswordManagerAccess.StickyPassword.Account result;

                // This login prompt is not gated by CredentialResolveMode, unlike the list picker
                // below.
                if (currentconnection.StickyPasswordAlwaysPromptForPassword)
                {
                    Services.IStickyPasswordLoginResult login = Kernel.UIService.ShowStickyPasswordLogin();

                    if (login.Canceled)
                    {
                        return false;
                    }
                    password = login.Password;
                }

                // Initialize must succeed before GetAccounts or GetAccount are called; a failed
                // login ends resolution.
                if (!Kernel.StickyPasswordService.Initialize(currentconnection.StickyPasswordUsername, password))
                {
                    return false;
                }

                // The account picker needs Auto mode; other modes fail rather than show it.
                if (currentconnection.StickyPasswordAlwaysPromptWithList)
                {
                    if (this.CredentialResolveMode != CredentialResolveMode.Auto)
                    {
                        return false;
                    }

                    Core.ISelectStickyPasswordEntryResult choice = Kernel.UIService.ShowSelectStickyPasswordEntry(currentconnection.StickyPasswordUsername, password, Kernel.StickyPasswordService.GetAccounts(), currentconnection.StickyPasswordAccountName);

                    if (choice.Canceled)
                    {
                        return false;
                    }
                    accountId = choice.AccountId;
                    usernameCredential = choice.CredentialUsername;
                }
                else
                {
                    accountId = currentconnection.StickyPasswordAccountId;
                    usernameCredential = currentconnection.StickyPasswordCredentialUsername;
                }

                // The account ID from the picker or the settings must still exist, otherwise
                // resolution fails.
                result = Kernel.StickyPasswordService.GetAccount(accountId);
                if (result == null)
                {
                    return false;                    
                }

                // Matching uses exact, case-sensitive comparison and stops at the first hit. For
                // example, with "admin" and "Admin" on the account, asking for "admin" returns
                // only the first. If nothing matches, the result is false with nothing set.
                foreach(Credentials cred in result.Credentials)
                {
                    if(cred.Username == usernameCredential)
                    {
                        this.UserName = cred.Username;
                        this.Password = cred.Password;
                        return true;
                    }
                }
                return false;                
            }
            catch (Exception exception)
            {
				// Anything thrown above ends here. The dialog is suppressed in Silent mode, but
				// the exception is always logged.
				ShowErrorMessage(MsgResources.AnUnexpectedErrorHasOccuredPleaseCheckTheExecutionLog);
                LogManager.LogSilentErrorWithoutErrorHandling(exception);
                return false;
            }
        }

        public override bool HasPromptForCredentials(Connection connection)
        {
            // A dynamic value means the account is preset, so no prompt is reported; otherwise
            // either prompt flag on the constructor's credentials counts.
            if (!string.IsNullOrEmpty(connection.CredentialDynamicValue))
            {
                return false;
            }

			return this.credentialsConnection.StickyPasswordAlwaysPromptForPassword || this.credentialsConnection.StickyPasswordAlwaysPromptWithList;
        }

        public override void InjectDynamicValue(CredentialsConnection credentialConnection, Connection owner, CredentialRepositoryDestination destination)
        {
            string dynamicVal = CredentialResolver.GetCredentialDynamicValue(owner, destination);

            if (owner == null || credentialConnection == null || string.IsNullOrEmpty(dynamicVal))
            {
                return;
            }
            // The expected format is "accountId||username". For example, "1024||jdoe" gives
            // account 1024 and user "jdoe". Any other number of parts is ignored, and an ID that
            // is not a whole number makes Convert.ToInt64 throw, which this method does not catch.
            string[] splittedDynamicVal = dynamicVal.Split(new[] { "||" }, StringSplitOptions.None);
            if (splittedDynamicVal.Count() != 2)
            {
                return;
            }

            string accountId = splittedDynamicVal[0];
            string accountCredential = splittedDynamicVal[1];

            credentialConnection.StickyPasswordAccountId = Convert.ToInt64(accountId);
            credentialConnection.StickyPasswordCredentialUsername = accountCredential;
            // Only the list picker is turned off; the master-password prompt still follows its own
            // setting.
            credentialConnection.StickyPasswordAlwaysPromptWithList = false;
        }
    }
}
