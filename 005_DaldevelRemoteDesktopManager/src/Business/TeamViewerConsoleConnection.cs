using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Settings of team viewer console entries, kept on the entry.
    /// </summary>
    public class TeamViewerConsoleConnection
    {
        public string Password { get; set; }

        public string UserName { get; set; }
    }
}
