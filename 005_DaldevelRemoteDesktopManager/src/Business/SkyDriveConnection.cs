using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Settings of sky drive entries, kept on the entry.
    /// </summary>
    public class SkyDriveConnection
    {
        public string LiveID { get; set; }
    }
}
