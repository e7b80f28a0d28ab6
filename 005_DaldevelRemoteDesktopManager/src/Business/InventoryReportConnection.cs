using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business.Connections;
using Daldevel.RemoteDesktopManager.Business.Connections.Attributes;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Settings of inventory report entries, kept on the entry.
    /// </summary>
    public class InventoryReportConnection
    {
        public string Domain { get; set; }

        public string Host { get; set; }

        public string ParentConnectionID { get; set; }

        [SensitiveProperty(SensitivePropertyType.Password)]
        public string Password { get; set; }

        public bool PromptForOptions { get; set; }

        public bool ShowLocalAccounts { get; set; }

        public bool ShowLogicalDrives { get; set; }

        public bool ShowNetworkAdapters { get; set; }

        public bool ShowPrinters { get; set; }

        public bool ShowProducts { get; set; }

        public bool ShowServices { get; set; }

        public bool ShowShares { get; set; }

        public bool ShowStartUp { get; set; }

        public bool ShowSystemInformations { get; set; }

        public bool ShowWindowsHotFixs { get; set; }

        public string UserName { get; set; }
    }
}
