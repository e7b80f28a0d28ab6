using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Settings of vpn add on settings entries, kept on the entry.
    /// </summary>
    public class VPNAddOnSettings
    {
        public string Properties { get; set; }
    }
}
