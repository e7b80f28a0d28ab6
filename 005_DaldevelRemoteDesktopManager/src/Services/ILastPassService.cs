/*
 * Service contract over PasswordManagerAccess.LastPass accounts: an IsInitialized flag, an Init
 * step that takes a CredentialsConnection, and account listing, selection and lookup by id.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    using System.Collections.Generic;
    using PasswordManagerAccess.LastPass;
    using Business;

    public interface ILastPassService : IService
    {
        bool IsInitialized { get; }

        IEnumerable<Account> AccountList();

        void Init(CredentialsConnection credentialsConnection);

        Account SelectLastPassEntry(CredentialsConnection credentialConnection);

        /// <summary>
        /// Uses the Try pattern: the bool reports whether the lookup succeeded, and the account
        /// comes back through the out parameter.
        /// </summary>
        bool TryGetItem(string accountId, out Account account);
    }
}
