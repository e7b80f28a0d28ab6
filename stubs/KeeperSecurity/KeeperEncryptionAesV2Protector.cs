// Stand-in for the Keeper SDK's KeeperSecurity.Utils (not served by NuGet): the configuration
// protector that KeeperManager registers; values are sealed with AES-GCM ("AES v2") under the key.
using System;
using System.Security.Cryptography;
using System.Text;
using KeeperSecurity.Configuration;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Parameters;

namespace KeeperSecurity.Utils
{
    public class KeeperEncryptionAesV2Protector : IConfigurationProtection
    {
        private const int NonceSize = 12;
        private const int TagBits = 128;
        private readonly byte[] key;

        public KeeperEncryptionAesV2Protector(byte[] key)
        {
            this.key = key;
        }

        public string Obscure(string data)
        {
            var nonce = new byte[NonceSize];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(nonce);
            }
            var sealedData = Run(true, nonce, Encoding.UTF8.GetBytes(data));
            var result = new byte[NonceSize + sealedData.Length];
            Buffer.BlockCopy(nonce, 0, result, 0, NonceSize);
            Buffer.BlockCopy(sealedData, 0, result, NonceSize, sealedData.Length);
            return Convert.ToBase64String(result);
        }

        public string Clarify(string data)
        {
            var bytes = Convert.FromBase64String(data);
            var nonce = new byte[NonceSize];
            Buffer.BlockCopy(bytes, 0, nonce, 0, NonceSize);
            var sealedData = new byte[bytes.Length - NonceSize];
            Buffer.BlockCopy(bytes, NonceSize, sealedData, 0, sealedData.Length);
            return Encoding.UTF8.GetString(Run(false, nonce, sealedData));
        }

        private byte[] Run(bool encrypt, byte[] nonce, byte[] input)
        {
            var cipher = new GcmBlockCipher(new AesEngine());
            cipher.Init(encrypt, new AeadParameters(new KeyParameter(key), TagBits, nonce));
            var output = new byte[cipher.GetOutputSize(input.Length)];
            var length = cipher.ProcessBytes(input, 0, input.Length, output, 0);
            cipher.DoFinal(output, length);
            return output;
        }
    }
}
