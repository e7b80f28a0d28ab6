using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business.Connections;
using Daldevel.RemoteDesktopManager.Business.Connections.Attributes;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Settings of power shell entries, kept on the entry.
    /// </summary>
    public class PowerShellConnection
    {
        public string Command { get; set; }

        public string Domain { get; set; }

        public string EmbeddedScript { get; set; }

        public string Host { get; set; }

        public bool IsEmbeddedScript { get; set; }

        public bool NoExit { get; set; }

        [SensitiveProperty(SensitivePropertyType.Password)]
        public string Password { get; set; }

        public int Port { get; set; }

        public bool RunAsAdministrator { get; set; }

        public string UserName { get; set; }

        public string JetUrl { get; set; }
    }
}
