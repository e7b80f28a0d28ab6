using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    /// <summary>
    /// Which history entries to delete.
    /// </summary>
    public class DeleteHistoryFilter
    {
        public Guid? ConnectionID { get; set; }

        public int? HistoryID { get; set; }

        public Guid? HistoryUuid { get; set; }

        public DeleteHistoryMode Mode { get; set; }

        public DateTime? ModifiedDate { get; set; }

        public string Scope { get; set; }
    }
}
