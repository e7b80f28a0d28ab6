using System;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.Utils;
using PasswordManagerAccess.Bitwarden;
using PasswordManagerAccess.Bitwarden.Ui;
using PasswordManagerAccess.Common;

namespace Daldevel.RemoteDesktopManager.Managers
{
    using Daldevel.RemoteDesktopManager.Kernel;

    /// <summary>
    /// The Bitwarden vault of the last successful Initialize: its accounts stay loaded until the
    /// next Initialize. A second factor is asked through the UI; a "remember me" token is kept,
    /// obfuscated, in the option extension's Bitwarden list, one per user name.
    /// </summary>
    public static class BitwardenManager
    {
        private static Account[] accounts = new Account[0];

        public static string GenerateRandomDeviceId()
        {
            return Guid.NewGuid().ToString();
        }

        public static Account[] GetAccounts()
        {
            return accounts;
        }

        /// <summary>
        /// Logs in and loads the accounts; false (logged) when the login fails or is canceled.
        /// The custom server URL cannot be handed to the vault library used here, which talks to
        /// its own store; it is logged when set.
        /// </summary>
        public static bool Initialize(string email, string password, string customUrl)
        {
            if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty(password))
            {
                return false;
            }

            if (!string.IsNullOrEmpty(customUrl))
            {
                LogManager.LogDebug("Bitwarden custom server URL ignored: " + customUrl);
            }

            try
            {
                var deviceId = OptionManager.OptionExtension.BitwardenDeviceId;
                var vault = Vault.Open(email, password, deviceId, new BitwardenUI(), new BitwardenSecureStorage(email, deviceId));
                accounts = vault.Accounts ?? new Account[0];
                return true;
            }
            catch (Exception ex)
            {
                LogManager.LogError(ex);
                return false;
            }
        }

        private class BitwardenSecureStorage : ISecureStorage
        {
            private readonly string prefix;
            private readonly string key;

            public BitwardenSecureStorage(string email, string key)
            {
                this.prefix = email.ToLowerInvariant() + "|";
                this.key = key;
            }

            public string LoadString(string name)
            {
                var entry = OptionManager.OptionExtension.BitwardenRememberMeList.FirstOrDefault(s => s.StartsWith(prefix, StringComparison.Ordinal));
                return entry == null ? null : entry.Substring(prefix.Length).Deobfuscate(key);
            }

            public void StoreString(string name, string value)
            {
                var list = OptionManager.OptionExtension.BitwardenRememberMeList;
                list.RemoveAll(s => s.StartsWith(prefix, StringComparison.Ordinal));
                list.Add(prefix + value.Obfuscate(key));
            }
        }

        private class BitwardenUI : IUi
        {
            public MfaMethod ChooseMfaMethod(MfaMethod[] availableMethods)
            {
                // The first method offered is used; its code is asked next.
                return availableMethods == null || availableMethods.Length == 0 ? MfaMethod.NONE : availableMethods[0];
            }

            public Passcode ProvidePasscode(MfaMethod method)
            {
                var check = UIService.ShowPasswordManagementTwoFactorLogin(ToTwoFactorMode(method), true);
                return check.Canceled ? null : new Passcode(check.Result, check.Remember);
            }

            public DuoChoice ChooseDuoFactor(PasswordManagerAccess.Common.DuoDevice[] devices)
            {
                var check = UIService.ShowPasswordManagerAccessDuo2FA(devices, true, false, false);
                return check.Canceled ? null : new DuoChoice(check.DuoDevice, check.DuoFactor, false);
            }

            public string ProvideDuoPasscode(PasswordManagerAccess.Common.DuoDevice device)
            {
                var check = UIService.ShowPasswordManagementTwoFactorLogin(PasswordManagerAccessTwoFactorMode.DuoSecurity, false);
                return check.Canceled ? null : check.Result;
            }

            public void UpdateDuoStatus(DuoStatus status, string text)
            {
                LogManager.LogDebug("Bitwarden Duo: " + status + " " + text);
            }

            private static PasswordManagerAccessTwoFactorMode? ToTwoFactorMode(MfaMethod method)
            {
                switch (method)
                {
                    case MfaMethod.GoogleAuth:
                        return PasswordManagerAccessTwoFactorMode.GoogleAuth;
                    case MfaMethod.Email:
                        return PasswordManagerAccessTwoFactorMode.Email;
                    case MfaMethod.Duo:
                        return PasswordManagerAccessTwoFactorMode.DuoSecurity;
                    case MfaMethod.YubiKey:
                        return PasswordManagerAccessTwoFactorMode.YubiKey;
                    default:
                        return null;
                }
            }
        }
    }
}
