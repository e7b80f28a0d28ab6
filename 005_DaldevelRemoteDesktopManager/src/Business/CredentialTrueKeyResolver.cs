/*
 * Resolves a user name and password from a True Key vault into the inherited UserName and
 * Password. Execute takes one of two paths: a selection list, used only in prompt mode, or a vault
 * fetch through a callback UI that matches the stored account ID. InjectDynamicValue stores an
 * account ID and turns the list off, so a later Execute takes the ID-matching path.
 * HasPromptForCredentials reports whether Execute would show the list.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    using Daldevel.RemoteDesktopManager.Kernel;
    using System;
    using System.Linq;
    using System.Threading;

    public class CredentialTrueKeyResolver : CredentialResolver
    {
        public CredentialTrueKeyResolver(CredentialsConnection credentialsConnection) : base(credentialsConnection, CredentialResolveMode.Prompt)
        {
        }

        public override bool Execute(Connection credConnection, Connection owner, CredentialRepositoryDestination destination = CredentialRepositoryDestination.Connection)
        {
            CredentialsConnection credentialConnection = credConnection.Credentials;
            if (credentialConnection.TrueKeyAlwaysPromptWithList)
            {
                // Outside prompt mode the list path gives up with false and shows nothing, since
                // picking an entry needs the user.
                if(CredentialResolveMode != CredentialResolveMode.Prompt)
                {
                    return false;
                }

                var result = Kernel.UIService.ShowSelectTrueKeyEntry(credentialConnection);
                // A cancelled dialog and a dialog closed with no selection are treated alike and
                // abort the connection.
                if (result.Canceled)
                {
                    throw new UserCancelConnectionException();
                }
                else if (result.SelectedAccount == null)
                {
                    throw new UserCancelConnectionException();
                }

                UserName = result.SelectedAccount.Username;
                Password = result.SelectedAccount.Password;
            }
            else
            {
                // The wait handle makes Execute block until the callback has run. Every exit of
                // the callback sets it before throwing, so WaitOne below always returns.
                ManualResetEvent mre = new ManualResetEvent(false);
                Kernel.UIService.ShowTrueKeyUI(credentialConnection, (result) =>
                {
                    if (result.Vault == null)
                    {
                        mre.Set();
                        throw new UserCancelConnectionException();
                    }

                    var fetchedAccounts = result.Vault.Accounts;

                    if (fetchedAccounts == null || fetchedAccounts.Length < 1)
                    {
                        mre.Set();
                        throw new UserCancelConnectionException();
                    }

                    // Both sides are lower-cased, so the match ignores case; a stored ID "ABC"
                    // matches an account whose Id prints as "abc".
                    var account = fetchedAccounts.FirstOrDefault(a => a.Id.ToString().ToLowerInvariant() == credentialConnection.TrueKeyAccountID.ToLowerInvariant());

                    if (account == null)
                    {
                        mre.Set();
                        throw new UserCancelConnectionException();
                    }
                    UserName = account.Username;
                    Password = account.Password;
                    mre.Set();
                });
                mre.WaitOne();
            }
            return true;
        }

        public override bool HasPromptForCredentials(Connection connection)
        {
            // A dynamic value means InjectDynamicValue supplies the account ID, so no list prompt
            // is expected.
            if (!string.IsNullOrEmpty(connection.CredentialDynamicValue))
            {
                return false;
            }
            return credentialsConnection.TrueKeyAlwaysPromptWithList;
        }

        public override void InjectDynamicValue(CredentialsConnection credentialConnection, Connection owner, CredentialRepositoryDestination destination)
        {
            var credentialId = GetCredentialDynamicValue(owner, destination);
            // A missing owner, connection or dynamic value leaves the connection settings
            // unchanged.
            if (owner == null || credentialConnection == null || string.IsNullOrEmpty(credentialId))
            {
                return;
            }

            credentialConnection.TrueKeyAccountID = credentialId;
            credentialConnection.TrueKeyAlwaysPromptWithList = false;
        }
    }
}
