using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Settings of desk roll entries, kept on the entry.
    /// </summary>
    public class DeskRollConnection
    {
        public string Password { get; set; }

        public string UserName { get; set; }
    }
}
