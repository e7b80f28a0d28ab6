using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business.Connections;
using Daldevel.RemoteDesktopManager.Business.Connections.Attributes;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Settings of file explorer entries, kept on the entry.
    /// </summary>
    public class FileExplorerConnection
    {
        public bool CloseSessionIfCannotNavigate { get; set; }

        public string Domain { get; set; }

        public string Folder { get; set; }

        public bool HideNavigationPane { get; set; }

        public string Host { get; set; }

        [SensitiveProperty(SensitivePropertyType.Password)]
        public string Password { get; set; }

        public bool RunAsAdmin { get; set; }

        public bool ShowHiddenFiles { get; set; }

        public bool UseRemote { get; set; }

        public string UserName { get; set; }

        public string ViewStyle { get; set; }
    }
}
