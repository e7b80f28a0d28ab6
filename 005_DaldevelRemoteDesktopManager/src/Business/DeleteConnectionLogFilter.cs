using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Which activity log lines to delete.
    /// </summary>
    public class DeleteConnectionLogFilter
    {
        public DateTime? Date { get; set; }

        public bool IncludeAdministrationLogs { get; set; }

        public string Scope { get; set; }
    }
}
