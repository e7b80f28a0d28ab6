using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Settings of wayk den entries, kept on the entry.
    /// </summary>
    public class WaykDenConnection
    {
        public string Host { get; set; }
    }
}
