using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business.Connections;
using Daldevel.RemoteDesktopManager.Business.Connections.Attributes;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Settings of i drac entries, kept on the entry.
    /// </summary>
    public class IDracConnection : WebConnection
    {
        public string Url { get; set; }

    }
}
