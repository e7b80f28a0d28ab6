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
        public bool Archived { get; set; }

        public Guid BackupJobID { get; set; }

        public string DatabaseFileName { get; set; }

        public DateTime EndDate { get; set; }

        public string FileName { get; set; }

        public Guid ID { get; set; }

        public string Notes { get; set; }

        public DateTime StartDate { get; set; }

        public bool Success { get; set; }
    }
}
