using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business.Connections
{
    /// <summary>
    /// A saved former version of a handbook page.
    /// </summary>
    public class ConnectionHandbookPageHistory
    {
        public string ConnectionHandbookPageID { get; set; }

        public string ConnectionID { get; set; }

        public string Data { get; set; }

        public string HistoryType { get; set; }

        public string ID { get; set; }

        public bool IsRevertable { get; set; }

        public DateTime ModifiedDate { get; set; }

        public string ModifiedLoggedUsername { get; set; }

        public string ModifiedUsername { get; set; }

        public string Name { get; set; }

        public int Version { get; set; }
    }
}
