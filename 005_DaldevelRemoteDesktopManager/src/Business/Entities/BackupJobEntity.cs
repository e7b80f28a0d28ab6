using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    /// <summary>
    /// A backup job of a data source: where it writes and when it runs.
    /// </summary>
    public class BackupJobEntity
    {
        public bool CopyOnly { get; set; }

        public DateTime CreationDate { get; set; }

        public string CreationLoggedUserName { get; set; }

        public string CreationUsername { get; set; }

        public bool FailureNotification { get; set; }

        public int HistoryLength { get; set; }

        public Guid ID { get; set; }

        public DateTime Interval { get; set; }

        public bool IsEnabled { get; set; }

        public bool IsEnabledDatabase { get; set; }

        public DateTime ModifiedDate { get; set; }

        public string ModifiedLoggedUserName { get; set; }

        public string ModifiedUsername { get; set; }

        public string Path { get; set; }

        public string PathDatabase { get; set; }

        public int SQLBackupTimeout { get; set; }

        public DateTime StartDateTime { get; set; }

        public bool SuccessNotification { get; set; }

        public bool TruncateLog { get; set; }
    }
}
