using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business.Connections;
using Daldevel.RemoteDesktopManager.Business.Connections.Attributes;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Settings of team viewer entries, kept on the entry.
    /// </summary>
    public class TeamViewerConnection
    {
        public TeamViewerConnectionType ConnectionType { get; set; }

        public string ID { get; set; }

        [SensitiveProperty(SensitivePropertyType.Password)]
        public string Password { get; set; }

        public bool PromptForPassword { get; set; }

        public int WaitTime { get; set; }
    }
}
