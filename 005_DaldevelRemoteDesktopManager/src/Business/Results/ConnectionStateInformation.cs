using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business.Results
{
    /// <summary>
    /// The state of an entry: checked out, locked or running, and by whom.
    /// </summary>
    public class ConnectionStateInformation
    {
        public Guid ConnectionID { get; set; }

        public DateTime? ExpirationDate { get; set; }

        public string MachineName { get; set; }

        public ConnectionStateType State { get; set; }

        public Guid? UserID { get; set; }
    }
}
