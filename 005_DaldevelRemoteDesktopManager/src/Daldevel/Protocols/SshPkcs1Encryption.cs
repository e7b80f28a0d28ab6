namespace Daldevel.Protocols
{
    /// <summary>
    /// Cipher of a traditional (PKCS#1) PEM key with a passphrase.
    /// </summary>
    public enum SshPkcs1Encryption
    {
        None,
        Des
    }
}
