using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// A private key kept for an entry: its data or file, pass phrase and the credentials it overrides.
    /// </summary>
    public class DataPrivateKey
    {
        public string PrivateKeyConnectionID { get; set; }

        public string PrivateKeyData { get; set; }

        public string PrivateKeyFileName { get; set; }

        public string PrivateKeyOverrideDomain { get; set; }

        public string PrivateKeyOverridePassword { get; set; }

        public string PrivateKeyOverrideUsername { get; set; }

        public string PrivateKeyPassPhrase { get; set; }

        public bool PrivateKeyPromptForPassPhrase { get; set; }

        public PrivateKeyType PrivateKeyType { get; set; }
    }
}
