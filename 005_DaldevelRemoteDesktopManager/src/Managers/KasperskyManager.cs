/*
 * Keeps one opened password vault in a static property and looks up its accounts and credentials.
 * Initialize opens the vault on a background task while the calling thread shows a wait indicator
 * and keeps pumping UI events. The lookup methods return null until a vault has been set.
 */
#region

using System;
using System.Threading.Tasks;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Properties;
using PasswordManagerAccess.Kaspersky;

#endregion

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class KasperskyManager
    {
        /// <summary>
        /// True once Vault is non-null, which happens when Initialize succeeds or a caller assigns
        /// Vault directly.
        /// </summary>
        public static bool IsInitialized => Vault != null;
        public static Vault Vault { get; set; }

        /// <summary>
        /// Returns null when no vault is open, when no account has accountID, or when that account
        /// holds no credential with credentialID.
        /// </summary>
        public static Credentials GetCredential(string accountID, string credentialID)
        {
            if (!IsInitialized)
            {
                return null;
            }

            foreach (var account in Vault.Accounts)
            {
                if (account.Id != accountID)
                {
                    continue;
                }

                foreach (var credential in account.Credentials)
                {
                    if (credential.Id == credentialID)
                    {
                        return credential;
                    }
                }

                // Only the first account whose Id matches is searched, so a later account with the
                // same Id is never examined.
                break;
            }

            return null;
        }

        public static Account[] GetAccounts()
        {
            if (!IsInitialized)
            {
                return null;
            }

            return Vault.Accounts;
        }

        public static bool Initialize(string username, string password, string masterPassword)
        {
            UIManager.ShowWaitProgress(MsgResources.LoadingAccountList);

            var hasRun = false;
            var res = Task.Run(() =>
            {
                try
                {
                    // Vault is assigned only after Open returns, so on failure it keeps its
                    // previous value.
                    Vault = Vault.Open(username, password, masterPassword);
                    return true;
                }
                catch(Exception ex)
                {
                    LogManager.LogError(ex);
                    return false;
                }
                finally
                {
                    hasRun = true;
                }
            });

            // Polls every 10 ms so the UI stays responsive. hasRun is set in the task's finally
            // block, so the loop ends on both success and failure.
            while (!hasRun)
            {
                UIManager.Sleep(10);
                ApplicationManager.DoEvents();
            }

            UIManager.HideWaitProgress();

            // Returns false when Open threw, because the task logged the exception and returned
            // false instead of faulting.
            return res.Result;
        }
    }
}
