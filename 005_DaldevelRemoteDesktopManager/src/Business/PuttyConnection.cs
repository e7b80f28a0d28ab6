using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Settings of putty entries, kept on the entry.
    /// </summary>
    public class PuttyConnection
    {
        public string CachedSessionHost { get; set; }

        public string Domain { get; set; }

        public string Host { get; set; }

        public string LoginName { get; set; }

        public string Password { get; set; }

        public int Port { get; set; }

        public string PrivateKeyData { get; set; }

        public string PrivateKeyFileName { get; set; }

        public string PrivateKeyPassPhrase { get; set; }

        public string PrivateKeyPromptForPassPhrase { get; set; }

        public PrivateKeyType PrivateKeyType { get; set; }

        public PuttyProtocolType ProtocolType { get; set; }

        public string ProxyCredentialConnectionID { get; set; }

        public string ProxyDomain { get; set; }

        public string ProxyPassword { get; set; }

        public string ProxyUserName { get; set; }

        public IEnumerable<string> Scripting { get; set; }

        public int ScriptingDelay { get; set; }

        public bool ScriptingEnterAfterCommand { get; set; }

        public IEnumerable<string> ScriptingMore { get; set; }

        public string SessionHost { get; set; }

        public string SessionLoginName { get; set; }

        public string SessionName { get; set; }

        public string SessionPassword { get; set; }

        public int SessionPort { get; set; }

        public bool UseSession { get; set; }
    }
}
