/*
 * Service contract for locking the application: one capability flag per unlock method, the current
 * lock state, stored Google Authenticator, Yubikey and fingerprint settings, and calls to lock, to
 * unlock with a password, and to save or clear the application logon.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    public interface ILockService : IService
    {
        bool CanLockApplication { get; }

        bool CanLockWithApplicationPassword { get; }

        bool CanLockWithGoogleAuthenticator { get; }

        bool CanLockWithWindowsPassword { get; }

        bool CanLockWithYubikey { get; }

        string GoogleAuthenticatorKey { get; set; }

        string IntegratedValue { get; }

        bool IsLocked { get; }

        bool ProtectWithFingerprint { get; set; }

        string Yubikey { get; set; }

        void ClearApplicationLogon();

        bool EnsureApplicationUnlocked(string password);

        void EnsureLockedIfNeeded();

        void Lock(bool minimize, bool isAutomatic = false);

        /// <summary>
        /// When omitted, nIterations defaults to 1000.
        /// </summary>
        void SaveApplicationLogon(string password, int nIterations = 1000);
    }
}
