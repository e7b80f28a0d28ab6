using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Daldevel.Utils
{
    public static class UnsafeEncryptionUtils
    {
        /// <summary>
        /// The SHA-256 hash of the text, in Base64.
        /// </summary>
        public static string CreateSHAHash(this string text)
        {
            using (var sha = SHA256.Create())
            {
                return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(text ?? string.Empty)));
            }
        }

        /// <summary>
        /// Sixteen random bytes, in Base64.
        /// </summary>
        public static string GenerateSalt()
        {
            var salt = new byte[16];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(salt);
            }

            return Convert.ToBase64String(salt);
        }

        /// <summary>
        /// AES-256-CBC in the OpenSSL "Salted__" form that the exported pages decrypt in the
        /// browser (GibberishAES): key and IV come from the password and a random salt through
        /// EVP_BytesToKey with MD5.
        /// </summary>
        public static string GibberishAesEncrypt(string text, string password)
        {
            var salt = new byte[8];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(salt);
            }

            var passwordBytes = Encoding.UTF8.GetBytes(password ?? string.Empty);
            var keyAndIV = new byte[48];
            var block = new byte[0];
            using (var md5 = MD5.Create())
            {
                for (var filled = 0; filled < keyAndIV.Length; filled += block.Length)
                {
                    block = md5.ComputeHash(block.Concat(passwordBytes).Concat(salt).ToArray());
                    Array.Copy(block, 0, keyAndIV, filled, Math.Min(block.Length, keyAndIV.Length - filled));
                }
            }

            using (var aes = Aes.Create())
            {
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                aes.Key = keyAndIV.Take(32).ToArray();
                aes.IV = keyAndIV.Skip(32).ToArray();
                using (var encryptor = aes.CreateEncryptor())
                {
                    var plain = Encoding.UTF8.GetBytes(text ?? string.Empty);
                    var cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                    var result = Encoding.ASCII.GetBytes("Salted__").Concat(salt).Concat(cipher).ToArray();
                    return Convert.ToBase64String(result);
                }
            }
        }
    }
}
