using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business.Connections;
using Daldevel.RemoteDesktopManager.Business.Connections.Attributes;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Settings of proxy tunnel entries, kept on the entry.
    /// </summary>
    public class ProxyTunnelConnection
    {
        public string Host { get; set; }

        public int LocalPort { get; set; }

        [SensitiveProperty(SensitivePropertyType.Password)]
        public string Password { get; set; }

        public string ProxyHost { get; set; }

        public int ProxyPort { get; set; }

        public ProxyTunnelType ProxyType { get; set; }

        public string Username { get; set; }
    }
}
