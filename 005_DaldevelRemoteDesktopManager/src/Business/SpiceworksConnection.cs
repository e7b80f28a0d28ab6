using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business.Connections;
using Daldevel.RemoteDesktopManager.Business.Connections.Attributes;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Settings of spiceworks entries, kept on the entry.
    /// </summary>
    public class SpiceworksConnection
    {
        [SensitiveProperty(SensitivePropertyType.Password)]
        public string Password { get; set; }

        public string UserName { get; set; }
    }
}
