using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business.Connections;
using Daldevel.RemoteDesktopManager.Business.Connections.Attributes;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Settings of box net entries, kept on the entry.
    /// </summary>
    public class BoxNetConnection
    {
        public bool Anonymous { get; set; }

        [SensitiveProperty(SensitivePropertyType.Password)]
        public string Password { get; set; }

        public bool UseMyAccountSettings { get; set; }

        public string UserName { get; set; }
    }
}
