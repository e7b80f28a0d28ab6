using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Settings of xen server entries, kept on the entry.
    /// </summary>
    public class XenServerConnection
    {
        public string Host { get; set; }

        public string Password { get; set; }

        public int Port { get; set; }

        public string UserName { get; set; }
    }
}
