namespace Daldevel.Protocols
{
    /// <summary>
    /// Cipher of a PKCS#8 key with a passphrase (PBES2, PBKDF2 with HMAC-SHA-1); Auto is AES-256.
    /// </summary>
    public enum SshPkcs8Encryption
    {
        Auto,
        Pbes2DesSha,
        Pbes2TripleDesSha,
        Pbes2Aes128Sha,
        Pbes2Aes256Sha
    }
}
