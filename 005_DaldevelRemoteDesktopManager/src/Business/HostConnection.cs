using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Settings of host entries, kept on the entry.
    /// </summary>
    public class HostConnection
    {
        public string Domain { get; set; }

        public string Host { get; set; }

        public string Password { get; set; }

        public string UserName { get; set; }
    }
}
