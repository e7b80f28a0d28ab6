using System;
using System.Security.Cryptography;
using System.Text;
using Base32;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Time-based one-time passwords (RFC 6238, HMAC-SHA1, six digits) for the authenticator-app,
    /// e-mail and SMS second factors. A secret is a random text; the app is given its UTF-8 bytes in
    /// Base32.
    /// </summary>
    public static class GoogleAuthenticatorManager
    {
        private const int CodeDigits = 6;
        private const int DefaultStep = 30;
        private const int SecretLength = 16;
        private const string SecretCharacters = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";

        public static string GenerateSecret()
        {
            var bytes = new byte[SecretLength];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(bytes);
            }

            var secret = new StringBuilder(SecretLength);
            foreach (var b in bytes)
            {
                secret.Append(SecretCharacters[b % SecretCharacters.Length]);
            }

            return secret.ToString();
        }

        /// <summary>
        /// The secret as the authenticator app takes it: Base32 without padding.
        /// </summary>
        public static string GetBase32Secret(string secret)
        {
            return Base32Encoder.Encode(Encoding.UTF8.GetBytes(secret ?? string.Empty)).TrimEnd('=');
        }

        /// <summary>
        /// The code of the current time step; stepSeconds of 0 or less uses 30 seconds.
        /// </summary>
        public static string GetPassword(string secret, int stepSeconds)
        {
            var step = stepSeconds > 0 ? stepSeconds : DefaultStep;
            return ComputeCode(secret, GetTimeStep(step));
        }

        /// <summary>
        /// The QR code (PNG bytes) that adds the secret to an authenticator app.
        /// </summary>
        public static byte[] GetQRCodeImage(string applicationName, string accountName, string secret)
        {
            return OtpHelper.GetQRCodeImage(applicationName, accountName, GetBase32Secret(secret));
        }

        /// <summary>
        /// True when the code is the one of the current 30-second step or of one of the window steps
        /// before or after it (to allow for clock drift).
        /// </summary>
        public static bool IsValid(string secret, string code, int window)
        {
            if (string.IsNullOrEmpty(secret) || string.IsNullOrWhiteSpace(code))
            {
                return false;
            }

            code = code.Trim().Replace(" ", string.Empty);
            var current = GetTimeStep(DefaultStep);
            for (var offset = -window; offset <= window; offset++)
            {
                if (string.Equals(ComputeCode(secret, current + offset), code, StringComparison.Ordinal))
                {
                    return true;
                }
            }

            return false;
        }

        private static string ComputeCode(string secret, long timeStep)
        {
            var counter = BitConverter.GetBytes(timeStep);
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(counter);
            }

            byte[] hash;
            using (var hmac = new HMACSHA1(Encoding.UTF8.GetBytes(secret ?? string.Empty)))
            {
                hash = hmac.ComputeHash(counter);
            }

            var offset = hash[hash.Length - 1] & 0x0F;
            var binary = ((hash[offset] & 0x7F) << 24) | (hash[offset + 1] << 16) | (hash[offset + 2] << 8) | hash[offset + 3];
            var code = binary % (int)Math.Pow(10, CodeDigits);
            return code.ToString().PadLeft(CodeDigits, '0');
        }

        private static long GetTimeStep(int stepSeconds)
        {
            var seconds = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
            return seconds / stepSeconds;
        }
    }
}
