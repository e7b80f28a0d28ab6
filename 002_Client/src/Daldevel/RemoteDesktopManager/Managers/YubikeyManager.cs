using System.Linq;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Stands in for the YubiKey OTP validation service (which this program cannot reach): a key
    /// is a one-time password of the YubiKey format (32 to 48 modhex characters, the first 12 the
    /// key's public ID), and a key validates a token when it is well formed and comes from the
    /// token's YubiKey (same public ID).
    /// </summary>
    public static class YubikeyManager
    {
        private const string MODHEX = "cbdefghijklnrtuv";
        private const int PUBLIC_ID_LENGTH = 12;

        /// <summary>
        /// The public ID of the YubiKey that gave the token.
        /// </summary>
        public static string ExtractSerial(string token)
        {
            return string.IsNullOrEmpty(token) || token.Length < PUBLIC_ID_LENGTH ? string.Empty : token.Substring(0, PUBLIC_ID_LENGTH).ToLowerInvariant();
        }

        public static bool Validate(string serial, string key)
        {
            return !string.IsNullOrEmpty(serial) && ValidateKey(key) && key.ToLowerInvariant().StartsWith(serial);
        }

        public static bool ValidateKey(string key)
        {
            return !string.IsNullOrEmpty(key) && key.Length >= 32 && key.Length <= 48 && key.ToLowerInvariant().All(c => MODHEX.IndexOf(c) >= 0);
        }
    }
}
