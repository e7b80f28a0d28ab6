using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Daldevel.Utils
{
    /// <summary>
    /// Protects stored values with a key: AES-256-CBC, the key and IV derived from the given key
    /// text and a random salt (PBKDF2, SHA-1, 10000 rounds). The salt is stored in front of the
    /// encrypted bytes; texts are exchanged as Base64.
    /// </summary>
    public static class ObfuscationUtils
    {
        private const int Iterations = 10000;
        private const int SaltLength = 16;

        /// <summary>
        /// Null or empty text gives an empty string.
        /// </summary>
        public static string Deobfuscate(this string value, string key)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }

            return Encoding.UTF8.GetString(Deobfuscate(Convert.FromBase64String(value), key));
        }

        /// <summary>
        /// Reverses ObfuscateInternal; empty input gives it back. A wrong key throws
        /// CryptographicException.
        /// </summary>
        public static byte[] Deobfuscate(this byte[] data, string key)
        {
            if (data == null || data.Length == 0)
            {
                return data;
            }

            var salt = new byte[SaltLength];
            Array.Copy(data, salt, SaltLength);
            using (var aes = CreateAes(key, salt))
            using (var decryptor = aes.CreateDecryptor())
            {
                return decryptor.TransformFinalBlock(data, SaltLength, data.Length - SaltLength);
            }
        }

        /// <summary>
        /// Null or empty text gives an empty string.
        /// </summary>
        public static string Obfuscate(this string value, string key)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }

            return Convert.ToBase64String(ObfuscateInternal(Encoding.UTF8.GetBytes(value), key));
        }

        public static byte[] ObfuscateInternal(this byte[] data, string key)
        {
            if (data == null || data.Length == 0)
            {
                return data;
            }

            var salt = new byte[SaltLength];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(salt);
            }

            using (var aes = CreateAes(key, salt))
            using (var encryptor = aes.CreateEncryptor())
            using (var output = new MemoryStream())
            {
                output.Write(salt, 0, salt.Length);
                var encrypted = encryptor.TransformFinalBlock(data, 0, data.Length);
                output.Write(encrypted, 0, encrypted.Length);
                return output.ToArray();
            }
        }

        private static Aes CreateAes(string key, byte[] salt)
        {
            using (var derive = new Rfc2898DeriveBytes(Encoding.UTF8.GetBytes(key ?? string.Empty), salt, Iterations))
            {
                var aes = Aes.Create();
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                aes.Key = derive.GetBytes(32);
                aes.IV = derive.GetBytes(16);
                return aes;
            }
        }
    }
}
