using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Settings of splunk entries, kept on the entry.
    /// </summary>
    public class SplunkConnection
    {
        public string Password { get; set; }

        public string UserName { get; set; }
    }
}
