using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Settings of virtualpc entries, kept on the entry.
    /// </summary>
    public class VirtualPCConnection
    {
        public string MachineName { get; set; }
    }
}
