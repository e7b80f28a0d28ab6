using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Settings of web dav entries, kept on the entry.
    /// </summary>
    public class WebDavConnection
    {
        public bool Anonymous { get; set; }

        public string Host { get; set; }

        public string Password { get; set; }

        public int Port { get; set; }

        public string PrivateKeyData { get; set; }

        public string PrivateKeyFileName { get; set; }

        public string PrivateKeyPassPhrase { get; set; }

        public string PrivateKeyPromptForPassPhrase { get; set; }

        public PrivateKeyType PrivateKeyType { get; set; }

        public string SshPassword { get; set; }

        public string SshUserName { get; set; }

        public string UserName { get; set; }
    }
}
