using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business.Connections;
using Daldevel.RemoteDesktopManager.Business.Connections.Attributes;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Settings of radmin entries, kept on the entry.
    /// </summary>
    public class RadminConnection
    {
        public string Domain { get; set; }

        public string Host { get; set; }

        public RadminMode Mode { get; set; }

        [SensitiveProperty(SensitivePropertyType.Password)]
        public string Password { get; set; }

        public string Username { get; set; }
    }
}
