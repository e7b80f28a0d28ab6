using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business.Connections
{
    /// <summary>
    /// A page of an entry's handbook: its title and text.
    /// </summary>
    public class ConnectionHandbookPage
    {
        public string ConnectionID { get; set; }

        public DateTime CreationDate { get; set; }

        public string CreationLoggedUsername { get; set; }

        public string CreationUsername { get; set; }

        public string Data { get; set; }

        public bool Default { get; set; }

        public string DisplayName { get; set; }

        public string ID { get; set; }

        public DateTime ModifiedDate { get; set; }

        public string ModifiedLoggedUsername { get; set; }

        public string ModifiedUsername { get; set; }

        public string Name { get; set; }

        public int SortPriority { get; set; }
    }
}
