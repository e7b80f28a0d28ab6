using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Settings of radmin entries, kept on the entry.
    /// </summary>
    public class RadminConnection
    {
        public string Domain { get; set; }

        public string Host { get; set; }

        public RadminMode Mode { get; set; }

        public string Password { get; set; }

        public string Username { get; set; }
    }
}
