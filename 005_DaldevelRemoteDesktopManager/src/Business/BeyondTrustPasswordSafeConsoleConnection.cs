using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business.Connections;
using Daldevel.RemoteDesktopManager.Business.Connections.Attributes;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Settings of beyond trust password safe console entries, kept on the entry.
    /// </summary>
    public class BeyondTrustPasswordSafeConsoleConnection : WebConnection
    {

        public string Host { get; set; }

    }
}
