// Part of the sign-in stand-in (the maker's account server and the servers that trust it are not
// here): the X25519 key pairs of its users and the sealing of a secret to a public key, in the form
// that the program opens (Daldevel.Cryptography.Managed.DecryptAsymmetric): header "DC", type 2,
// kind 3, a one-time public key, a nonce and AES-256-GCM under SHA-256 of the X25519 secret.
using System.Linq;
using System.Security.Cryptography;
using Org.BouncyCastle.Crypto.Agreement;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;

namespace Stubs.SignIn
{
    public static class KeySealing
    {
        private static readonly SecureRandom Random = new SecureRandom();

        /// <summary>A new key pair: (private key, public key), 32 bytes each.</summary>
        public static (byte[], byte[]) GenerateKeyPair()
        {
            var privateKey = new X25519PrivateKeyParameters(Random);
            return (privateKey.GetEncoded(), privateKey.GeneratePublicKey().GetEncoded());
        }

        public static byte[] Seal(byte[] data, byte[] publicKey)
        {
            var (oneTimePrivate, oneTimePublic) = GenerateKeyPair();
            var agreement = new X25519Agreement();
            agreement.Init(new X25519PrivateKeyParameters(oneTimePrivate, 0));
            var secret = new byte[agreement.AgreementSize];
            agreement.CalculateAgreement(new X25519PublicKeyParameters(publicKey, 0), secret, 0);
            byte[] key;
            using (var sha = SHA256.Create())
            {
                key = sha.ComputeHash(secret);
            }

            var nonce = new byte[12];
            Random.NextBytes(nonce);
            var head = new byte[] { 0x44, 0x43, 2, 3 }.Concat(oneTimePublic).ToArray();
            var gcm = new GcmBlockCipher(new AesEngine());
            gcm.Init(true, new AeadParameters(new KeyParameter(key), 128, nonce, head));
            var output = new byte[gcm.GetOutputSize(data.Length)];
            gcm.DoFinal(output, gcm.ProcessBytes(data, 0, data.Length, output, 0));
            return head.Concat(nonce).Concat(output).ToArray();
        }
    }
}
