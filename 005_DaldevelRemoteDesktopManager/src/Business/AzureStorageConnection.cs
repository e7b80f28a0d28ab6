using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business.Connections;
using Daldevel.RemoteDesktopManager.Business.Connections.Attributes;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Settings of azure storage entries, kept on the entry.
    /// </summary>
    public class AzureStorageConnection
    {
        public string AccountName { get; set; }

        [SensitiveProperty(SensitivePropertyType.Normal)]
        public string AccountSharedKey { get; set; }

        public string Container { get; set; }

        public bool ForceNodeRefresh { get; set; }

        public string LocalPath { get; set; }

        public bool ShowFilesInTreeView { get; set; }

        public bool ShowLocalFiles { get; set; }

        public bool UseDevelopmentStorage { get; set; }

        public bool UseSSL { get; set; }
    }
}
