using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    /// <summary>
    /// A line of the log of a backup job.
    /// </summary>
    public class BackupLogEntity
    {
        public string Archived { get; set; }

        public string BackupJobID { get; set; }

        public string DatabaseFileName { get; set; }

        public string EndDate { get; set; }

        public string FileName { get; set; }

        public string ID { get; set; }

        public string Notes { get; set; }

        public string StartDate { get; set; }

        public string Success { get; set; }
    }
}
