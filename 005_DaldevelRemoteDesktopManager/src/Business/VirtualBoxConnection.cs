using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Settings of virtual box entries, kept on the entry.
    /// </summary>
    public class VirtualBoxConnection
    {
        public string MachineName { get; set; }
    }
}
