using System;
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

        public void Dispose()
        {
            value.Dispose();
        }
    }
}
