using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Settings of terminal console entries, kept on the entry.
    /// </summary>
    public class TerminalConsoleConnection
    {
        public string Domain { get; set; }

        public string Host { get; set; }

        public string Password { get; set; }

        public string UserName { get; set; }
    }
}
