using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Settings of intel entries, kept on the entry.
    /// </summary>
    public class IntelConnection
    {
        public string Host { get; set; }

        public string Password { get; set; }

        public int Port { get; set; }

        public string Username { get; set; }
    }
}
