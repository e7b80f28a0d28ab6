using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Settings of i drac entries, kept on the entry.
    /// </summary>
    public class IDracConnection
    {
        public string Password { get; set; }

        public string Url { get; set; }

        public string UserName { get; set; }
    }
}
