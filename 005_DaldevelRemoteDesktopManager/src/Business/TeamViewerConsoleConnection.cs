using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business.Connections;
using Daldevel.RemoteDesktopManager.Business.Connections.Attributes;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Settings of team viewer console entries, kept on the entry.
    /// </summary>
    public class TeamViewerConsoleConnection
    {
        [SensitiveProperty(SensitivePropertyType.Password)]
        public string Password { get; set; }

        public string UserName { get; set; }
    }
}
