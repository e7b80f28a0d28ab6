/*
 * Resolves a credential from a CyberArk vault through CyberArkManager, gated by a Site-or-better
 * license. Execute logs in with either the user's account settings or the connection's own
 * CyberArk username and password. It then reads one account, either by ID (optionally picked from
 * a list dialog) or by a safe-and-keyword search that must match exactly one account. The
 * account's username, domain and password go into the inherited properties. InjectDynamicValue
 * rewrites the credential from a per-entry dynamic value so that Execute skips the list dialog.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    using Daldevel.RemoteDesktopManager.Kernel;
    public class CredentialCyberArkResolver : CredentialResolver
    {
        public CredentialCyberArkResolver(CredentialsConnection credentialsConnection)
            : base(credentialsConnection, CredentialResolveMode.EnforcePrompt)
        {
        }

        public override bool Execute(Connection credConnection, Connection owner, CredentialRepositoryDestination destination = CredentialRepositoryDestination.Connection)
        {
            try
            {
                // Without a Site license the user gets a message with a help button, the error is
                // logged against the owner's credential connection, and false is returned before
                // any network call.
                if (!Kernel.RegistrationService.IsSiteOrBetter(Kernel.RegistrationService.Serial))
                {
                    Kernel.UIService.ShowMessageWithAction(UIResources.FrmCyberArkInvalidLicense_WizardTitle, MsgResources.TheCyberArkIntegrationRequiresAtLeastASiteLicense, UIResources.butHelp, (object sender, EventArgs args) =>
                    {
                        System.Diagnostics.Process.Start("open", "https://docs.example/redirection/cyberark-site-license");

                    });

                    CyberArkManager.LogInavalidLicenseError(EngineCurrencyManager.DataSourceEngine.FindConnection(owner.CredentialConnectionID));
                    return false;
                }

                if (CredentialResolveMode == CredentialResolveMode.DisablePrompt)
                {
                    return false;
                }

                CredentialsConnection connection = credConnection.Credentials;
                string username;
                string userpassword;

                if (connection.CyberArkUseMyAccountSettings)
                {
                    // An empty stored username means the account settings must be filled in first.
                    // That dialog is offered only in EnforcePrompt mode, and cancelling it returns
                    // false.
                    if (string.IsNullOrEmpty(Kernel.DataSourceService.UserSettings.CyberArkUsername))
                    {
                        if (this.CredentialResolveMode != CredentialResolveMode.EnforcePrompt)
                        {
                            return false;
                        }

                        if (!Kernel.UIService.ShowCyberArkMyAccountSettings())
                        {
                            return false;
                        }
                    }

                    username = Kernel.DataSourceService.UserSettings.CyberArkUsername;
                    userpassword = Kernel.DataSourceService.UserSettings.CyberArkPassword;
                }
                else
                {
                    username = connection.CyberArkUsername;
                    userpassword = connection.CyberArkPassword;
                }

                // A blank virtual directory name falls back to "PasswordVault". The same name is
                // used for every later call, Logoff included.
                var cyberarkVirtualDirectoryName = !string.IsNullOrEmpty(connection.CyberArkVirtualDirectoryName) ? connection.CyberArkVirtualDirectoryName : "PasswordVault";
                string token = null;

                try
                {
                    token = CyberArkManager.Login(connection.CyberArkUrl, cyberarkVirtualDirectoryName, connection.CyberArkApiVersion, connection.CyberArkAuthenticationMode, username, userpassword);

                    // A null token means login failed. The user is told, and the cancel exception
                    // that follows is rethrown by the outer catch rather than turned into false.
                    if (token == null)
                    {
                        Kernel.UIService.ShowMessage(MsgResources.CyberArkUnableToConnectToServer);
                        throw new UserCancelConnectionException();
                    }

                    var safeName = connection.CyberArkSafeName;
                    var searchKeywords = connection.CyberArkKeywords;
                    var accountID = connection.CyberArkAccountID;

                    // With the list option on, the user picks from the safes visible to this
                    // token. The chosen account's ID replaces the stored CyberArkAccountID, so the
                    // ID branch below is taken. Finding no safes and cancelling the dialog both
                    // abort with a cancel exception.
                    if (connection.CyberArkAlwaysPromptWithList)
                    {
                        var safes = CyberArkManager.GetSafes(connection.CyberArkUrl, cyberarkVirtualDirectoryName, token);
                        if (safes == null || safes.Length < 1)
                        {
                            Kernel.UIService.ShowErrorMessage(MsgResources.CyberArkNoSafeCouldBeFound, false);
                            throw new UserCancelConnectionException();
                        }

                        var selected = Kernel.UIService.ShowSelectCyberArkAccount(safes, connection.CyberArkUrl, cyberarkVirtualDirectoryName, token);
                        if (selected == null)
                        {
                            throw new UserCancelConnectionException();
                        }

                        accountID = selected.ID;
                    }

                    if (!string.IsNullOrEmpty(accountID))
                    {
                        var cyberArkAccountV10 = CyberArkManager.GetAccount(connection.CyberArkUrl, cyberarkVirtualDirectoryName, token, accountID, connection.CyberArkDomainSearchMethod, connection.CyberArkDomainField, connection.CyberArkDomainCustomField);
                        UserName = cyberArkAccountV10.Username;
                        Domain = cyberArkAccountV10.Domain;
                        Password = CyberArkManager.GetAccountPassword(connection.CyberArkUrl, cyberarkVirtualDirectoryName, token, accountID, string.Empty, string.Empty, 0, string.Empty);
                    }
                    else
                    {
                        // Without an ID, the safe and keywords are searched. Zero matches and more
                        // than one match both abort, so only an AccountCount of exactly 1 is
                        // accepted, and its first entry is used.
                        CyberArkGetAccountsResult accounts = CyberArkManager.GetAccountsV9(connection.CyberArkUrl, cyberarkVirtualDirectoryName, token, safeName, searchKeywords, connection.CyberArkDomainSearchMethod, connection.CyberArkDomainField, connection.CyberArkDomainCustomField);

                        if (accounts == null || accounts.Accounts == null || accounts.AccountCount < 1)
                        {
                            Kernel.UIService.ShowMessage(MsgResources.CyberArkNoAccountsCouldBeFound);
                            throw new UserCancelConnectionException();
                        }

                        if (accounts.AccountCount > 1)
                        {
                            Kernel.UIService.ShowMessage(MsgResources.CyberArkUnableToConnectMultipleCyberArkCredentialsWereFoundPleaseContactYourAdministrator);
                            throw new UserCancelConnectionException();
                        }

                        UserName = accounts.Accounts[0].Username;
                        Domain = accounts.Accounts[0].Domain;
                        Password = CyberArkManager.GetAccountPasswordV9(connection.CyberArkUrl, cyberarkVirtualDirectoryName, token, accounts.Accounts[0].AccountID);
                    }

                    CanUseInsecure = false;
                    return true;
                }
                finally
                {
                    // Logoff runs on success, on the cancel exceptions above and on any other
                    // error, but only if login returned a token.
                    if (token != null)
                    {
                        CyberArkManager.Logoff(connection.CyberArkUrl, cyberarkVirtualDirectoryName, connection.CyberArkApiVersion, token);
                    }
                }
            }
            catch (Exception ex)
            {
                // Cancel exceptions, as Kernel.ErrorService.IsException detects them, are rethrown
                // unchanged; any other exception is logged silently and yields false.
                if (Kernel.ErrorService.IsException<UserCancelConnectionException>(ex))
                {
                    throw;
                }

                LogManager.LogSilentErrorWithoutErrorHandling(ex);
                return false;
            }
        }

        /// <summary>
        /// An entry with its own dynamic value expects no prompt. Otherwise the answer is the list
        /// flag of the credential this resolver was built with, not of the argument.
        /// </summary>
        public override bool HasPromptForCredentials(Connection connection)
        {
            if (!string.IsNullOrEmpty(connection.CredentialDynamicValue))
            {
                return false;
            }

            return credentialsConnection.CyberArkAlwaysPromptWithList;
        }

        /// <summary>
        /// Reads the dynamic value as either "safe||keywords" or an account ID. For example,
        /// "Windows||srv01" sets the safe to "Windows" and the keywords to "srv01". Because empty
        /// pieces are dropped, "||srv01" gives one part, so the whole string becomes the account
        /// ID; the same happens with three or more parts. A null owner or credential, or an empty
        /// or whitespace value, changes nothing.
        /// </summary>
        public override void InjectDynamicValue(CredentialsConnection credentialConnection, Connection owner, CredentialRepositoryDestination destination)
        {
            var value = GetCredentialDynamicValue(owner, destination);

            if (owner == null || credentialConnection == null || string.IsNullOrEmpty(value))
            {
                return;
            }

            if (string.IsNullOrWhiteSpace(value))
                return;

            var parts = value.Split(new[] { "||" }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 2)
            {
                credentialConnection.CyberArkSafeName = parts[0];
                credentialConnection.CyberArkKeywords = parts[1];
            }
            else
            {
                credentialConnection.CyberArkAccountID = value;
            }
            // Clearing the list flag stops Execute from opening the account dialog for this
            // credential.
            credentialConnection.CyberArkAlwaysPromptWithList = false;
        }
    }
}
