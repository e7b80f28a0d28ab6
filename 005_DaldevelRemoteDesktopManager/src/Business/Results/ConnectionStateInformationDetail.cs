using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business.Results
{
    /// <summary>
    /// One user's state on an entry.
    /// </summary>
    public class ConnectionStateInformationDetail
    {
        public string Comment { get; set; }

        public string ConnectionID { get; set; }

        public string CreationDate { get; set; }

        public string CreationLoggedUserName { get; set; }

        public string CreationUsername { get; set; }

        public string ExpirationDate { get; set; }

        public string MachineName { get; set; }

        public string RepositoryID { get; set; }

        public ConnectionStateType State { get; set; }

        public Guid UserID { get; set; }
    }
}
