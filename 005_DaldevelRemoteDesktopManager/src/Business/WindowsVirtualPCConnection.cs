using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Settings of windows virtualpc entries, kept on the entry.
    /// </summary>
    public class WindowsVirtualPCConnection
    {
        public string MachineName { get; set; }
    }
}
