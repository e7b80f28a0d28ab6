using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Settings of ilo entries, kept on the entry.
    /// </summary>
    public class ILOConnection
    {
        public string Domain { get; set; }

        public string Password { get; set; }

        public string Url { get; set; }

        public string UserName { get; set; }
    }
}
