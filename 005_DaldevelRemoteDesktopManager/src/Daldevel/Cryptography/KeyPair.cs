namespace Daldevel.Cryptography
{
    /// <summary>
    /// An X25519 key pair, 32 bytes each.
    /// </summary>
    public class KeyPair
    {
        public KeyPair(byte[] privateKey, byte[] publicKey)
        {
            PrivateKey = privateKey;
            PublicKey = publicKey;
        }

        public byte[] PrivateKey { get; }

        public byte[] PublicKey { get; }

        /// <summary>
        /// The public key in Base64.
        /// </summary>
        public string PublicKeyString => System.Convert.ToBase64String(PublicKey);
    }
}
