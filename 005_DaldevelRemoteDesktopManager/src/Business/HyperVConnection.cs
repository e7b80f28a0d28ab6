using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Settings of hyperv entries, kept on the entry.
    /// </summary>
    public class HyperVConnection
    {
        public string Domain { get; set; }

        public string Host { get; set; }

        public string MachineName { get; set; }

        public string Password { get; set; }

        public string UserName { get; set; }
    }
}
