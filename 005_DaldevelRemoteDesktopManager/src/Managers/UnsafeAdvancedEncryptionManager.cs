using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The master key derived from the application password (PBKDF2 with a random salt), which
    /// encrypts the local secrets, and AES-256 encryption and password hashing built on it.
    /// The options keep "iterations|salt|check" as EncryptionInfo: the check is the SHA-256 of the
    /// key, so a password can be verified without storing it.
    /// </summary>
    public static class UnsafeAdvancedEncryptionManager
    {
        private const int DefaultIterations = 1000;
        private const int HashIterations = 10000;
        private const int IVSize = 16;
        private const int KeySize = 32;
        private const int SaltSize = 16;

        /// <summary>
        /// Null while no application password is entered.
        /// </summary>
        public static byte[] Masterkey { get; set; }

        public static byte[] AdvancedDecrypt(byte[] data, byte[] key)
        {
            using (var aes = CreateAes(key))
            {
                aes.IV = data.Take(IVSize).ToArray();
                using (var decryptor = aes.CreateDecryptor())
                {
                    return decryptor.TransformFinalBlock(data, IVSize, data.Length - IVSize);
                }
            }
        }

        public static string AdvancedDecrypt(string value, byte[] key)
        {
            return string.IsNullOrEmpty(value) ? value : Encoding.UTF8.GetString(AdvancedDecrypt(Convert.FromBase64String(value), key));
        }

        /// <summary>
        /// AES-256-CBC with a random IV put in front of the cipher text.
        /// </summary>
        public static byte[] AdvancedEncrypt(byte[] data, byte[] key)
        {
            using (var aes = CreateAes(key))
            {
                aes.GenerateIV();
                using (var encryptor = aes.CreateEncryptor())
                {
                    return aes.IV.Concat(encryptor.TransformFinalBlock(data, 0, data.Length)).ToArray();
                }
            }
        }

        public static string AdvancedEncrypt(string value, byte[] key)
        {
            return string.IsNullOrEmpty(value) ? value : Convert.ToBase64String(AdvancedEncrypt(Encoding.UTF8.GetBytes(value), key));
        }

        public static byte[] ApplicationPasswordDecrypt(string value)
        {
            return AdvancedDecrypt(Convert.FromBase64String(value), Masterkey);
        }

        public static byte[] ApplicationPasswordEncrypt(string value)
        {
            return AdvancedEncrypt(Encoding.UTF8.GetBytes(value), Masterkey);
        }

        /// <summary>
        /// The SHA-256 of the pass phrase: the same pass phrase always gives the same key.
        /// </summary>
        public static byte[] DerivePasswordWithoutSalt(string passphrase)
        {
            using (var sha = SHA256.Create())
            {
                return sha.ComputeHash(Encoding.UTF8.GetBytes(passphrase ?? string.Empty));
            }
        }

        /// <summary>
        /// Derives a new master key from the password with a new salt and keeps its check in the
        /// options.
        /// </summary>
        public static void GenerateEncryptionInfo(string password, int iterations = DefaultIterations)
        {
            var salt = new byte[SaltSize];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(salt);
            }

            Masterkey = DeriveKey(password, salt, iterations);
            OptionManager.Options.EncryptionInfo = string.Join("|", iterations, Convert.ToBase64String(salt), Convert.ToBase64String(Check(Masterkey)));
        }

        /// <summary>
        /// "salt:hash", both in Base64, with PBKDF2.
        /// </summary>
        public static string HashPassword(string password)
        {
            var salt = new byte[SaltSize];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(salt);
            }

            return Convert.ToBase64String(salt) + ":" + Convert.ToBase64String(DeriveKey(password, salt, HashIterations));
        }

        /// <summary>
        /// Data of the earlier scheme, encrypted with the password itself. Null when the password
        /// does not decrypt it.
        /// </summary>
        public static string LocalDecryptWithPassword(string data, string password)
        {
            try
            {
                return UnsafeEncryptionManager.Deobfuscate(data, password);
            }
            catch (CryptographicException)
            {
                return null;
            }
            catch (FormatException)
            {
                return null;
            }
        }

        /// <summary>
        /// On success the master key is derived from the password.
        /// </summary>
        public static bool VerifyApplicationPassword(string password)
        {
            var parts = (OptionManager.Options.EncryptionInfo ?? string.Empty).Split('|');
            if (parts.Length != 3)
            {
                return false;
            }

            var key = DeriveKey(password, Convert.FromBase64String(parts[1]), int.Parse(parts[0]));
            if (!Check(key).SequenceEqual(Convert.FromBase64String(parts[2])))
            {
                return false;
            }

            Masterkey = key;
            return true;
        }

        public static bool VerifyHashedPassword(string hashedPassword, string password)
        {
            var parts = (hashedPassword ?? string.Empty).Split(':');
            if (parts.Length != 2)
            {
                return false;
            }

            return DeriveKey(password, Convert.FromBase64String(parts[0]), HashIterations).SequenceEqual(Convert.FromBase64String(parts[1]));
        }

        private static byte[] Check(byte[] key)
        {
            using (var sha = SHA256.Create())
            {
                return sha.ComputeHash(key);
            }
        }

        private static Aes CreateAes(byte[] key)
        {
            var aes = Aes.Create();
            aes.Key = key;
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            return aes;
        }

        private static byte[] DeriveKey(string password, byte[] salt, int iterations)
        {
            using (var derive = new Rfc2898DeriveBytes(password ?? string.Empty, salt, iterations))
            {
                return derive.GetBytes(KeySize);
            }
        }
    }
}
