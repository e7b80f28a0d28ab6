/*
 * Keeps one shared in-memory list of Dashlane accounts copied from a vault, and looks accounts up
 * by id. GetAccount reloads that list from the given vault, then searches a snapshot of it.
 * RefreshAccounts always empties the list first, so a missing vault, an empty vault or a read
 * failure leaves the list empty instead of stale. GetDeviceID returns the locally imported device
 * id and generates a random one when the import fails or gives an empty id.
 */
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using PasswordManagerAccess;
using PasswordManagerAccess.Dashlane;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Daldevel.RemoteDesktopManager.Business
{
    public static class DashlaneHelper
    {
        /// <summary>
        /// Shared by every caller and refilled in full on each RefreshAccounts call.
        /// </summary>
        private static readonly List<Account> accountList = new List<Account>();

        public static Account BrowseVault(Vault vault)
        {
            return UIService.SelectDashlaneEntry(vault);
        }

        public static Account GetAccount(Vault vault, string accountId)
        {
            RefreshAccounts(vault);

            var accounts = GetAccountsFromCache();

            foreach (var account in accounts)
            {
                // Both ids are lower-cased before comparing, so "AbC" matches "abc". The first
                // match wins, and null is returned when nothing matches.
                if (account.Id.ToLowerInvariant() == accountId.ToLowerInvariant()) return account;
            }

            return null;
        }

        public static Account[] GetAccountsFromCache()
        {
            // Hands back an array copy, so a later Clear does not change what a caller is looping
            // over.
            return accountList.ToArray();
        }

        public static string GetDeviceID(string username, string password)
        {
            var deviceId = string.Empty;

            try
            {
                deviceId = Import.ImportLocalDeviceId(username, password);
            }
            catch (Exception e)
            {
                // The import error is logged and swallowed, so the random-id fallback below still
                // runs.
                LogManager.LogDebug(e, false, true);
            }

            if (string.IsNullOrEmpty(deviceId))
            {
                deviceId = Vault.GenerateRandomDeviceId();
            }

            return deviceId;
        }

        public static void RefreshAccounts(Vault vault)
        {
            // Clearing happens before the try, so every early return or exception leaves the cache
            // empty.
            accountList.Clear();

            try
            {
                // Reading vault.Accounts is inside the try, so any exception it raises is caught
                // and reported below.
                if (vault?.Accounts == null || !vault.Accounts.Any()) return;

                accountList.AddRange(vault.Accounts);
            }
            catch (Exception e)
            {
                UIService.ShowErrorMessage(MsgResources.UnableToAccessTheDashlaneVaultPleaseVerifyYourCredentials, false);
                LogManager.LogSilentError(e, true);
            }
        }
    }
}
