/*
 * Exposes LastPass account access by delegating every member to the static LastPassManager. The
 * manager holds the initialization state and the accounts; this class keeps none itself.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using PasswordManagerAccess.LastPass;
using System.Collections.Generic;
using System.Security;

namespace Daldevel.RemoteDesktopManager.Services
{
    public class LastPassService : ILastPassService
    {
        /// <summary>
        /// Read on every access rather than cached, so it reflects any Init call, whether made
        /// through this service or directly on the manager.
        /// </summary>
        public bool IsInitialized => LastPassManager.IsInitialized;

        public string ServiceName => "LastPassService";

        public IEnumerable<Account> AccountList() => LastPassManager.AccountList();

        public void Init(CredentialsConnection credentialsConnection)
        {
            LastPassManager.Init(credentialsConnection);
        }

        public Account SelectLastPassEntry(CredentialsConnection credentialConnection) => LastPassManager.SelectLastPassEntry(credentialConnection);

        public bool TryGetItem(string accountId, out Account account) => LastPassManager.TryGetItem(accountId, out account);
    }
}
