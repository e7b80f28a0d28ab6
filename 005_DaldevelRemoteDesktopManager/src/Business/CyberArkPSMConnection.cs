using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business.Connections;
using Daldevel.RemoteDesktopManager.Business.Connections.Attributes;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Settings of cyber arkpsm entries, kept on the entry.
    /// </summary>
    public class CyberArkPSMConnection
    {
        public string CyberArkServer { get; set; }

        public string Domain { get; set; }

        public string Host { get; set; }

        [SensitiveProperty(SensitivePropertyType.Password)]
        public string Password { get; set; }

        public string Username { get; set; }
    }
}
