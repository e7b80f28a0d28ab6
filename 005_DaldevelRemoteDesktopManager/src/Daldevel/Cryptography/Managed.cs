using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Org.BouncyCastle.Crypto.Agreement;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;

namespace Daldevel.Cryptography
{
    /// <summary>
    /// Encryption with a key, a password or a key pair. Data sealed with a key or a password is
    /// AES-256-GCM behind a header (Utils.ValidateHeader); passwords are stretched with
    /// PBKDF2-HMAC-SHA256 (the caller's iteration count) and a random salt; key pairs are X25519,
    /// and data for a public key is sealed with a one-time key pair. Decrypting what does not open
    /// gives null.
    /// </summary>
    public static class Managed
    {
        private const int NonceSize = 12;
        private const int SaltSize = 16;
        private const int DefaultIterations = 10000;
        private static readonly SecureRandom Random = new SecureRandom();

        public static byte[] GenerateKey(int size)
        {
            var key = new byte[size];
            Random.NextBytes(key);
            return key;
        }

        public static byte[] EncryptWithKey(byte[] data, byte[] key)
        {
            return Seal(DataType.CiphertextV2, SealKind.Key, new byte[0], data, KeyOf(key));
        }

        public static byte[] EncryptWithKey(string data, byte[] key)
        {
            return EncryptWithKey(Utils.StringToUtf8ByteArray(data), key);
        }

        public static string EncryptWithKeyAsBase64String(string data, byte[] key, CipherTextVersion version = CipherTextVersion.Version2)
        {
            return data == null ? null : Utils.EncodeToBase64String(EncryptWithKey(data, key));
        }

        public static string EncryptWithKeyAsBase64String(byte[] data, byte[] key, CipherTextVersion version = CipherTextVersion.Version2)
        {
            return data == null ? null : Utils.EncodeToBase64String(EncryptWithKey(data, key));
        }

        public static byte[] DecryptWithKey(byte[] data, byte[] key, byte[] unused = null)
        {
            return Open(data, SealKind.Key, prefix => KeyOf(key));
        }

        public static byte[] DecryptWithKey(string base64Data, byte[] key, byte[] unused = null)
        {
            return DecryptWithKey(Utils.DecodeFromBase64(base64Data), key);
        }

        public static string DecryptWithKeyAsUtf8String(string base64Data, byte[] key)
        {
            var data = DecryptWithKey(base64Data, key);
            return data == null ? null : Utils.ByteArrayToUtf8String(data);
        }

        public static string DecryptWithKeyAsString(string base64Data, byte[] key)
        {
            return DecryptWithKeyAsUtf8String(base64Data, key);
        }

        public static byte[] Encrypt(byte[] data, byte[] key)
        {
            return EncryptWithKey(data, key);
        }

        public static byte[] Decrypt(byte[] data, byte[] key, byte[] unused = null)
        {
            return DecryptWithKey(data, key);
        }

        public static string EncryptWithPasswordAsBase64String(byte[] data, string password, int iterations = DefaultIterations, CipherTextVersion version = CipherTextVersion.Version2)
        {
            var salt = GenerateKey(SaltSize);
            var prefix = salt.Concat(BitConverter.GetBytes(iterations)).ToArray();
            return Utils.EncodeToBase64String(Seal(DataType.CiphertextV2, SealKind.Password, prefix, data, Stretch(password, salt, iterations)));
        }

        public static string EncryptWithPasswordAsBase64String(string data, string password, int iterations = DefaultIterations, CipherTextVersion version = CipherTextVersion.Version2)
        {
            return data == null ? null : EncryptWithPasswordAsBase64String(Utils.StringToUtf8ByteArray(data), password, iterations, version);
        }

        public static string EncryptWithPasswordAsString(string data, string password, int iterations = DefaultIterations, CipherTextVersion version = CipherTextVersion.Version2)
        {
            return EncryptWithPasswordAsBase64String(data, password, iterations, version);
        }

        /// <summary>
        /// The iteration count written with the data is the one used; the caller's must match it.
        /// </summary>
        public static byte[] DecryptWithPassword(string base64Data, string password, int iterations = DefaultIterations)
        {
            return Open(Utils.DecodeFromBase64(base64Data), SealKind.Password, prefix =>
                BitConverter.ToInt32(prefix, SaltSize) == iterations ? Stretch(password, prefix.Take(SaltSize).ToArray(), iterations) : null,
                SaltSize + 4);
        }

        public static string DecryptWithPasswordAsUtf8String(string base64Data, string password, int iterations = DefaultIterations)
        {
            var data = DecryptWithPassword(base64Data, password, iterations);
            return data == null ? null : Utils.ByteArrayToUtf8String(data);
        }

        public static string DecryptWithPasswordAsString(string base64Data, string password, int iterations = DefaultIterations)
        {
            return DecryptWithPasswordAsUtf8String(base64Data, password, iterations);
        }

        public static KeyPair GenerateKeyPair()
        {
            var privateKey = new X25519PrivateKeyParameters(Random);
            return new KeyPair(privateKey.GetEncoded(), privateKey.GeneratePublicKey().GetEncoded());
        }

        /// <summary>
        /// The key both sides reach from their own private key and the other's public key.
        /// </summary>
        public static byte[] MixKeyExchange(byte[] privateKey, byte[] publicKey)
        {
            var agreement = new X25519Agreement();
            agreement.Init(new X25519PrivateKeyParameters(privateKey, 0));
            var secret = new byte[agreement.AgreementSize];
            agreement.CalculateAgreement(new X25519PublicKeyParameters(publicKey, 0), secret, 0);
            using (var sha = SHA256.Create())
            {
                return sha.ComputeHash(secret);
            }
        }

        public static byte[] EncryptAsymmetric(byte[] data, byte[] publicKey)
        {
            var ephemeral = GenerateKeyPair();
            return Seal(DataType.CiphertextV2, SealKind.Asymmetric, ephemeral.PublicKey, data, MixKeyExchange(ephemeral.PrivateKey, publicKey));
        }

        public static byte[] DecryptAsymmetric(byte[] data, byte[] privateKey)
        {
            if (privateKey == null || privateKey.Length != 32)
            {
                return null;
            }
            return Open(data, SealKind.Asymmetric, prefix => MixKeyExchange(privateKey, prefix), 32);
        }

        /// <summary>
        /// "iterations:salt:hash" (Base64), PBKDF2-HMAC-SHA256.
        /// </summary>
        public static string HashPassword(byte[] password, int iterations)
        {
            var salt = GenerateKey(SaltSize);
            using (var pbkdf2 = new Rfc2898DeriveBytes(password, salt, iterations, HashAlgorithmName.SHA256))
            {
                return iterations + ":" + Convert.ToBase64String(salt) + ":" + Convert.ToBase64String(pbkdf2.GetBytes(32));
            }
        }

        /// <summary>
        /// The hash kept as bytes: the UTF-8 text of the HashPassword result.
        /// </summary>
        public static bool VerifyPassword(byte[] password, byte[] hash)
        {
            return VerifyPassword(password, hash == null ? null : System.Text.Encoding.UTF8.GetString(hash));
        }

        public static bool VerifyPassword(byte[] password, string hash)
        {
            var parts = (hash ?? string.Empty).Split(':');
            if (parts.Length != 3 || !int.TryParse(parts[0], out var iterations))
            {
                return false;
            }
            try
            {
                using (var pbkdf2 = new Rfc2898DeriveBytes(password, Convert.FromBase64String(parts[1]), iterations, HashAlgorithmName.SHA256))
                {
                    return pbkdf2.GetBytes(32).SequenceEqual(Convert.FromBase64String(parts[2]));
                }
            }
            catch (FormatException)
            {
                return false;
            }
        }

        public static byte[] DeriveKeyArgon2(byte[] password, Argon2.Argon2Parameters parameters)
        {
            var generator = new Argon2BytesGenerator();
            generator.Init(new Org.BouncyCastle.Crypto.Parameters.Argon2Parameters.Builder(parameters.Type)
                .WithVersion(Org.BouncyCastle.Crypto.Parameters.Argon2Parameters.Version13)
                .WithIterations(parameters.Iterations)
                .WithMemoryAsKB(parameters.MemoryKiB)
                .WithParallelism(parameters.Parallelism)
                .WithSalt(parameters.Salt)
                .Build());
            var key = new byte[parameters.KeyLength];
            generator.GenerateBytes(password, key);
            return key;
        }

        private enum SealKind : byte
        {
            Key = 1,
            Password = 2,
            Asymmetric = 3
        }

        private static byte[] KeyOf(byte[] key)
        {
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }
            if (key.Length == 32)
            {
                return key;
            }
            using (var sha = SHA256.Create())
            {
                return sha.ComputeHash(key);
            }
        }

        private static byte[] Stretch(string password, byte[] salt, int iterations)
        {
            using (var pbkdf2 = new Rfc2898DeriveBytes(Utils.StringToUtf8ByteArray(password ?? string.Empty), salt, iterations, HashAlgorithmName.SHA256))
            {
                return pbkdf2.GetBytes(32);
            }
        }

        /// <summary>
        /// header (3) | kind (1) | prefix | nonce (12) | AES-256-GCM ciphertext and tag; the
        /// header, kind and prefix are authenticated too.
        /// </summary>
        private static byte[] Seal(DataType type, SealKind kind, byte[] prefix, byte[] data, byte[] key)
        {
            var nonce = GenerateKey(NonceSize);
            var head = Utils.Header(type).Concat(new[] { (byte)kind }).Concat(prefix).ToArray();
            var gcm = new GcmBlockCipher(new AesEngine());
            gcm.Init(true, new AeadParameters(new KeyParameter(key), 128, nonce, head));
            var output = new byte[gcm.GetOutputSize(data.Length)];
            var length = gcm.ProcessBytes(data, 0, data.Length, output, 0);
            gcm.DoFinal(output, length);
            return head.Concat(nonce).Concat(output).ToArray();
        }

        private static byte[] Open(byte[] sealedData, SealKind kind, Func<byte[], byte[]> keyFor, int prefixLength = 0)
        {
            var headLength = Utils.HeaderLength + 1 + prefixLength;
            if (sealedData == null || sealedData.Length < headLength + NonceSize + 16 ||
                !Utils.ValidateHeader(sealedData, DataType.CiphertextV2) || sealedData[Utils.HeaderLength] != (byte)kind)
            {
                return null;
            }
            var head = sealedData.Take(headLength).ToArray();
            var key = keyFor(head.Skip(Utils.HeaderLength + 1).ToArray());
            if (key == null)
            {
                return null;
            }
            try
            {
                var gcm = new GcmBlockCipher(new AesEngine());
                gcm.Init(false, new AeadParameters(new KeyParameter(key), 128, sealedData.Skip(headLength).Take(NonceSize).ToArray(), head));
                var body = sealedData.Skip(headLength + NonceSize).ToArray();
                var output = new byte[gcm.GetOutputSize(body.Length)];
                var length = gcm.ProcessBytes(body, 0, body.Length, output, 0);
                length += gcm.DoFinal(output, length);
                return output.Take(length).ToArray();
            }
            catch (Org.BouncyCastle.Crypto.InvalidCipherTextException)
            {
                return null;
            }
        }
    }
}
