using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Hashes and AES encryption with keys derived from a pass phrase, for settings, offline files
    /// and attachments. Obfuscate is ObfuscationUtils' scheme (a random salt in front of the
    /// cipher text); EncryptWithSalt derives key and IV from the pass phrase and the salt, so the
    /// same input gives the same output.
    /// </summary>
    public static class UnsafeEncryptionManager
    {
        private const int Iterations = 1000;
        private const int IVSize = 16;

        public static string CalculateMD5(byte[] value)
        {
            using (var md5 = MD5.Create())
            {
                return md5.ComputeHash(value).ByteArrayToHexString().ToLowerInvariant();
            }
        }

        public static string CalculateMD5(string value)
        {
            return CalculateMD5(Encoding.UTF8.GetBytes(value ?? string.Empty));
        }

        public static string CreateHash(string value)
        {
            using (var sha = SHA256.Create())
            {
                return sha.ComputeHash(Encoding.UTF8.GetBytes(value ?? string.Empty)).ByteArrayToHexString().ToLowerInvariant();
            }
        }

        public static byte[] DecryptWithSalt(byte[] cipherText, string passPhrase, string saltValue)
        {
            using (var aes = CreateAes(passPhrase, saltValue))
            using (var decryptor = aes.CreateDecryptor())
            {
                return decryptor.TransformFinalBlock(cipherText, 0, cipherText.Length);
            }
        }

        public static string DecryptWithSalt(string cipherText, string passPhrase, string saltValue)
        {
            if (string.IsNullOrEmpty(cipherText))
            {
                return cipherText;
            }

            return Encoding.UTF8.GetString(DecryptWithSalt(Convert.FromBase64String(cipherText), passPhrase, saltValue));
        }

        public static byte[] Deobfuscate(byte[] data, string passPhrase)
        {
            return ObfuscationUtils.Deobfuscate(data, passPhrase);
        }

        public static string Deobfuscate(string cipherText, string passPhrase)
        {
            if (string.IsNullOrEmpty(cipherText))
            {
                return cipherText;
            }

            return Encoding.UTF8.GetString(Deobfuscate(Convert.FromBase64String(cipherText), passPhrase));
        }

        public static byte[] EncryptWithSalt(byte[] plainText, string passPhrase, string saltValue)
        {
            using (var aes = CreateAes(passPhrase, saltValue))
            using (var encryptor = aes.CreateEncryptor())
            {
                return encryptor.TransformFinalBlock(plainText, 0, plainText.Length);
            }
        }

        public static string EncryptWithSalt(string plainText, string passPhrase, string saltValue)
        {
            if (string.IsNullOrEmpty(plainText))
            {
                return plainText;
            }

            return Convert.ToBase64String(EncryptWithSalt(Encoding.UTF8.GetBytes(plainText), passPhrase, saltValue));
        }

        /// <summary>
        /// A new random 256-bit key.
        /// </summary>
        public static byte[] GenerateKey()
        {
            var key = new byte[32];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(key);
            }

            return key;
        }

        /// <summary>
        /// The hash (by algorithm name, such as "MD5" or "SHA256") of the password followed by
        /// the salt, in Base64.
        /// </summary>
        public static string HashPassword(string password, string salt, string hashType)
        {
            using (var algorithm = HashAlgorithm.Create(hashType))
            {
                return Convert.ToBase64String(algorithm.ComputeHash(Encoding.UTF8.GetBytes((password ?? string.Empty) + salt)));
            }
        }

        /// <summary>
        /// The file is encrypted with a key from machineName, this computer's name by default. A
        /// missing file gives a new instance or the default value, as createAnInstanceIfNotExists
        /// says.
        /// </summary>
        public static T LoadObjectFromEncryptedFile<T>(string fileName, bool createAnInstanceIfNotExists, string machineName = null)
        {
            if (!File.Exists(fileName))
            {
                return createAnInstanceIfNotExists ? Activator.CreateInstance<T>() : default(T);
            }

            var data = Deobfuscate(File.ReadAllBytes(fileName), machineName ?? Environment.MachineName);
            return (T)SerializationManager.LoadObjectFromBytes(data, typeof(T));
        }

        private static byte[] Obfuscate(byte[] data, string passPhrase)
        {
            return ObfuscationUtils.ObfuscateInternal(data, passPhrase);
        }

        public static Stream Obfuscate(Stream plainText, string passPhrase)
        {
            using (var buffer = new MemoryStream())
            {
                plainText.CopyTo(buffer);
                return new MemoryStream(Obfuscate(buffer.ToArray(), passPhrase));
            }
        }

        public static string Obfuscate(string plainText, string passPhrase)
        {
            if (string.IsNullOrEmpty(plainText))
            {
                return plainText;
            }

            return Convert.ToBase64String(Obfuscate(Encoding.UTF8.GetBytes(plainText), passPhrase));
        }

        public static void SaveObjectToEncryptedFile(string fileName, object value, string machineName = null)
        {
            var data = SerializationManager.SaveObjectToBytes(value);
            File.WriteAllBytes(fileName, Obfuscate(data, machineName ?? Environment.MachineName));
        }

        private static Aes CreateAes(string passPhrase, string saltValue)
        {
            // Rfc2898DeriveBytes needs at least eight bytes of salt; the hash of the salt text
            // always has them.
            byte[] salt;
            using (var sha = SHA256.Create())
            {
                salt = sha.ComputeHash(Encoding.UTF8.GetBytes(saltValue ?? string.Empty));
            }

            using (var derive = new Rfc2898DeriveBytes(passPhrase ?? string.Empty, salt, Iterations))
            {
                var aes = Aes.Create();
                aes.Key = derive.GetBytes(32);
                aes.IV = derive.GetBytes(IVSize);
                return aes;
            }
        }
    }
}
