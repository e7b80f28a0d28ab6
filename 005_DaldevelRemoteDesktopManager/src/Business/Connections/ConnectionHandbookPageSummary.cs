using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business.Connections
{
    /// <summary>
    /// A handbook page without its text, for lists.
    /// </summary>
    public class ConnectionHandbookPageSummary
    {
        public ConnectionHandbookPageSummary()
        {
        }

        /// <summary>
        /// The summary of a page: all of it but its text.
        /// </summary>
        public ConnectionHandbookPageSummary(ConnectionHandbookPage page)
        {
            ConnectionID = page.ConnectionID;
            CreationDate = page.CreationDate;
            CreationLoggedUsername = page.CreationLoggedUsername;
            CreationUsername = page.CreationUsername;
            Default = page.Default;
            DisplayName = page.DisplayName;
            ID = page.ID;
            ModifiedDate = page.ModifiedDate;
            ModifiedLoggedUsername = page.ModifiedLoggedUsername;
            ModifiedUsername = page.ModifiedUsername;
            Name = page.Name;
            SortPriority = page.SortPriority;
        }

        public string ConnectionID { get; set; }

        public DateTime CreationDate { get; set; }

        public string CreationLoggedUsername { get; set; }

        public string CreationUsername { get; set; }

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
