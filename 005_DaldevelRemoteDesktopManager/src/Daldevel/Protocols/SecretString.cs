using System;
using System.Runtime.InteropServices;
using System.Security;

namespace Daldevel.Protocols
{
    /// <summary>
    /// A password or pass phrase handed to a protocol client, kept encrypted in memory.
    /// </summary>
    public sealed class SecretString : IDisposable
    {
        private readonly SecureString value;

        internal SecretString(SecureString value)
        {
            this.value = value;
            this.value.MakeReadOnly();
        }

        /// <summary>
        /// The plain text, for the protocol clients that must send it.
        /// </summary>
        internal string Reveal()
        {
            var ptr = Marshal.SecureStringToGlobalAllocUnicode(value);
            try
            {
                return Marshal.PtrToStringUni(ptr);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(ptr);
            }
        }

        public void Dispose()
        {
            value.Dispose();
        }
    }
}
