/*
 * Controls the application lock by reporting and editing lock settings held by the static
 * LockManager, and by deciding when the application becomes locked or unlocked.
 * EnsureLockedIfNeeded sets the lock flag from whichever protections are configured.
 * EnsureApplicationUnlocked clears that flag only after the application password check and both
 * two-factor descriptors accept. The only state kept here is a guard flag that stops an unlock
 * check from starting while another one is still running.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using System;

namespace Daldevel.RemoteDesktopManager.Services
{
    public class LockService : ILockService
    {

        /// <summary>
        /// Set for the whole of an ApplicationLogon call and cleared in a finally block. A nested
        /// EnsureApplicationUnlocked call made in the meantime returns false instead of running a
        /// second logon.
        /// </summary>
        private bool checkingEnsureUnlocked;

        public bool CanLockApplication => LockManager.CanLockApplication;

        public bool CanLockWithApplicationPassword => LockManager.CanLockWithApplicationPassword;

        public bool CanLockWithGoogleAuthenticator => LockManager.CanLockWithGoogleAuthenticator;

        public bool CanLockWithWindowsPassword => LockManager.CanLockWithWindowsPassword;

        public bool CanLockWithYubikey => LockManager.CanLockWithYubikey;

        public string GoogleAuthenticatorKey
        {
            get => LockManager.GoogleAuthenticatorKey;
            set => LockManager.GoogleAuthenticatorKey = value;
        }

        public string IntegratedValue => "[INTEGRATED]";

        public bool IsLocked => LockManager.IsLocked;

        public bool ProtectWithFingerprint
        {
            get => LockManager.ProtectWithFingerprint;
            set => LockManager.ProtectWithFingerprint = value;
        }

        public string ServiceName => "LockService";

        public string Yubikey
        {
            get => LockManager.Yubikey;
            set => LockManager.Yubikey = value;
        }

        public void ClearApplicationLogon()
        {
            LockManager.ClearApplicationLogon();
        }

        public bool EnsureApplicationUnlocked(string password)
        {
            // When the application is already unlocked there is nothing to validate, so the
            // password is ignored and the guard flag is not touched.
            if (!IsLocked)
            {
                return true;
            }

            if (checkingEnsureUnlocked)
            {
                return false;
            }

            checkingEnsureUnlocked = true;

            try
            {
                return ApplicationLogon(password);
            }
            finally
            {
                // Cleared in finally so that an exception thrown by a validator does not leave
                // every later call returning false.
                checkingEnsureUnlocked = false;
            }
        }

        public void EnsureLockedIfNeeded()
        {
            // This assignment works both ways: if no Yubikey, authenticator key, application
            // password, encrypted options or fingerprint protection is configured, it also unlocks
            // the application.
            LockManager.IsLocked = (!String.IsNullOrEmpty(LockManager.Yubikey) 
                                    || !String.IsNullOrEmpty(LockManager.GoogleAuthenticatorKey) 
                                    || !String.IsNullOrEmpty(LockManager.ApplicationPassword) 
                                    || OptionManager.Options.ApplicationPasswordEncrypt 
                                    || LockManager.ProtectWithFingerprint);
        }

        /// <summary>
        /// Lock the current session
        /// </summary>
        /// <param name="minimize"></param>
        /// <param name="isAutomatic"></param>
        public void Lock(bool minimize, bool isAutomatic = false)
        {
            LockManager.Lock(minimize, isAutomatic);
        }

        public void SaveApplicationLogon(string password, int nIterations = 1000)
        {
            LockManager.SaveApplicationLogon(password, nIterations);
        }

        private static bool ApplicationLogon(string password)
        {
            // The checks run in the order password, Yubikey, Google Authenticator, and the first
            // failure skips the rest. IsLocked is cleared only after all three pass.
            if (!ValidateApplicationPasswordLogon(password))
            {
                return false;
            }

            if (!TwoFactorManager.YubikeyDescriptor.ValidateApplicationMode())
            {
                return false;
            }

            if (!TwoFactorManager.GoogleAuthenticatorDescriptor.ValidateApplicationMode())
            {
                return false;
            }

            LockManager.IsLocked = false;
            return true;
        }

        private static void ExtractLockInfo(out string password)
        {
            LockManager.ExtractLockInfo(out password);
        }

        private static bool ValidateApplicationPasswordLogon(string userPassword)
        {
            string lockPassword; //This is the current password
            ExtractLockInfo(out lockPassword);

            // With no stored password and unencrypted options there is nothing to check, so this
            // step passes and the two-factor checks alone decide the outcome.
            if (String.IsNullOrEmpty(lockPassword) && !OptionManager.Options.ApplicationPasswordEncrypt)
            {
                return true;
            }

            // The lock is forced on here, so a failed password check leaves the application
            // locked.
            LockManager.IsLocked = true;       // Set to true if it's not.

            if (LockManager.IsIntegratedSecurityPassword(lockPassword))
            {
                // Integrated security checks the supplied password against the current Windows
                // user name from Environment.UserName rather than against a stored application
                // password.
                if (LockManager.ValidateIntegratedSecurity(Environment.UserName, userPassword))
                {
                    return true;
                }
                else
                {
                    return false;
                }   
            }
            else
            {
                if (LockManager.ValidateApplicationLogon(userPassword))
                {
                    // Options are decrypted only after the password has been validated, and the
                    // same password the user typed is used to decrypt them.
                    LockManager.DecryptOptions(userPassword);
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }
    }
}
