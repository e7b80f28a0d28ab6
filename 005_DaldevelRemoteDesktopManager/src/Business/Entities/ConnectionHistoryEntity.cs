using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    /// <summary>
    /// A saved former version of an entry.
    /// </summary>
    public class ConnectionHistoryEntity
    {
        public Guid ConnectionID { get; set; }

        public string ConnectionSubType { get; set; }

        public int ConnectionType { get; set; }

        public DateTime? CreationDate { get; set; }

        public string Data { get; set; }

        public string Description { get; set; }

        public string GroupName { get; set; }

        public string HistoryType { get; set; }

        public int ID { get; set; }

        public DateTime ModifiedDate { get; set; }

        public string ModifiedLoggedUserName { get; set; }

        public string ModifiedUsername { get; set; }

        public string Name { get; set; }

        public Guid? RepositoryID { get; set; }

        public Guid Uuid { get; set; }
    }
}
