namespace Daldevel.RemoteDesktopManager.Business
{
    using System;
    using System.Linq;
    using Daldevel.RemoteDesktopManager.Kernel;
    using PasswordManagerAccess.LastPass;

    /// <summary>
    /// Reads the user name and password of one LastPass entry: the entry named by the owner's
    /// dynamic value, else the entry whose name is the credential's LastPassName, or one the user
    /// picks from the list when the credential asks for it (or names none).
    /// </summary>
    public class CredentialLastPassResolver : CredentialResolver
    {
        public CredentialLastPassResolver(CredentialsConnection credentialsConnection) : base(credentialsConnection)
        {
        }

        public override bool Execute(Connection credConnection, Connection owner, CredentialRepositoryDestination destination = CredentialRepositoryDestination.Connection)
        {
            var credentials = credConnection.Credentials;
            LastPassService.Init(credentials);
            if (!LastPassService.IsInitialized)
            {
                return false;
            }

            Account account = null;
            var entryId = GetCredentialDynamicValue(owner, destination);

            if (credentials.LastPassAlwaysPromptWithList || (string.IsNullOrEmpty(entryId) && string.IsNullOrEmpty(credentials.LastPassName)))
            {
                // Picking from the list needs the user.
                if (CredentialResolveMode == CredentialResolveMode.None)
                {
                    return false;
                }

                account = LastPassService.SelectLastPassEntry(credentials);
            }
            else if (!string.IsNullOrEmpty(entryId))
            {
                LastPassService.TryGetItem(entryId, out account);
            }
            else
            {
                account = LastPassService.AccountList()?.FirstOrDefault(a => string.Equals(a.Name, credentials.LastPassName, StringComparison.OrdinalIgnoreCase));
            }

            if (account == null)
            {
                return false;
            }

            UserName = account.Username;
            Password = account.Password;
            return true;
        }
    }
}
