using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Settings of screen connect entries, kept on the entry.
    /// </summary>
    public class ScreenConnectConnection
    {
        public string Host { get; set; }

        public string Password { get; set; }

        public string UserName { get; set; }
    }
}
