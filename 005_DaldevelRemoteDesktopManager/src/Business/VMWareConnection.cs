using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Settings of vm ware entries, kept on the entry.
    /// </summary>
    public class VMWareConnection
    {
        public string Application { get; set; }

        public string Domain { get; set; }

        public string FileName { get; set; }

        public string Password { get; set; }

        public string Server { get; set; }

        public string UserName { get; set; }
    }
}
