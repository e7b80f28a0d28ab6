using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business.Results
{
    /// <summary>
    /// One user's state on an entry.
    /// </summary>
    public class ConnectionStateInformationDetail : ConnectionStateInformation
    {
        public string Comment { get; set; }

        public DateTime CreationDate { get; set; }

        public string CreationLoggedUserName { get; set; }

        public string CreationUsername { get; set; }

        public Guid RepositoryID { get; set; }

    }
}
