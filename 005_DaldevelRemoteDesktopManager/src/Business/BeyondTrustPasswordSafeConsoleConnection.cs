using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Settings of beyond trust password safe console entries, kept on the entry.
    /// </summary>
    public class BeyondTrustPasswordSafeConsoleConnection
    {
        public string Domain { get; set; }

        public string Host { get; set; }

        public string Password { get; set; }

        public string UserName { get; set; }
    }
}
