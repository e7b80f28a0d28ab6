using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Settings of x window entries, kept on the entry.
    /// </summary>
    public class XWindowConnection
    {
        public string FileName { get; set; }
    }
}
