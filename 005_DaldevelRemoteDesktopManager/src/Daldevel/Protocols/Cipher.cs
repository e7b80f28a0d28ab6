using System.Security.Cryptography;

namespace Daldevel.Protocols
{
    /// <summary>
    /// Raw block cipher operations: whole blocks in, whole blocks out, no padding.
    /// </summary>
    public static class Cipher
    {
        public enum Type
        {
            Aes256Cbc
        }

        public static byte[] Decrypt(byte[] data, Type type, byte[] key, byte[] iv)
        {
            using (var aes = Aes.Create())
            {
                aes.KeySize = 256;
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.None;
                aes.Key = key;
                aes.IV = iv;

                using (var decryptor = aes.CreateDecryptor())
                {
                    return decryptor.TransformFinalBlock(data, 0, data.Length);
                }
            }
        }
    }
}
