using System;

namespace Daldevel.Cryptography
{
    /// <summary>
    /// An encryption or decryption that failed.
    /// </summary>
    public class DaldevelCryptoException : Exception
    {
        public DaldevelCryptoException(string message, Exception innerException = null)
            : base(message, innerException)
        {
        }
    }
}
