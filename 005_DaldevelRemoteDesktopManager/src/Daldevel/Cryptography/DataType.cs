namespace Daldevel.Cryptography
{
    /// <summary>
    /// The kind of data a header announces.
    /// </summary>
    public enum DataType : byte
    {
        Key = 1,
        CiphertextV2 = 2,
        Ciphertext = CiphertextV2
    }
}
