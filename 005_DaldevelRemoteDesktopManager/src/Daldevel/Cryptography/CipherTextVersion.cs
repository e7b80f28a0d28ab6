namespace Daldevel.Cryptography
{
    /// <summary>
    /// The ciphertext layout asked for; both are written in the current layout.
    /// </summary>
    public enum CipherTextVersion
    {
        V1 = 1,
        Version2 = 2
    }
}
