using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Settings of hub entries, kept on the entry.
    /// </summary>
    public class HubConnection
    {
        public string EncryptedPasswordKey { get; set; }

        public string EncryptedSensitiveKey { get; set; }

        public byte[] PasswordKey { get; set; }

        public byte[] SensitiveKey { get; set; }
    }
}
