using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business.Connections;
using Daldevel.RemoteDesktopManager.Business.Connections.Attributes;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Settings of vm ware entries, kept on the entry.
    /// </summary>
    public class VMWareConnection
    {
        public VMWareApplication Application { get; set; }

        public string Domain { get; set; }

        public string FileName { get; set; }

        [SensitiveProperty(SensitivePropertyType.Password)]
        public string Password { get; set; }

        public string Server { get; set; }

        public string UserName { get; set; }
    }
}
