using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business.Connections;
using Daldevel.RemoteDesktopManager.Business.Connections.Attributes;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Settings of google drive entries, kept on the entry.
    /// </summary>
    public class GoogleDriveConnection
    {
        public bool Anonymous { get; set; }

        public bool CommandReplyLogEnabled { get; set; }

        public bool FirstSave { get; set; }

        public string HomeDirectory { get; set; }

        public string LocalPath { get; set; }

        [SensitiveProperty(SensitivePropertyType.Normal)]
        public string RefreshToken { get; set; }

        public bool SharedWithMe { get; set; }

        public bool ShowFilesInTreeView { get; set; }

        public bool ShowLocalFiles { get; set; }

        public bool UseCredentialRepository { get; set; }

        public bool UseMyAccountSettings { get; set; }

        public string UserName { get; set; }

        public VerboseLevel VerboseLevel { get; set; }
    }
}
