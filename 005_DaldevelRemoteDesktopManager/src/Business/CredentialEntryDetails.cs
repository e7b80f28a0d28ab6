using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business.Models.DPS
{
    /// <summary>
    /// The details of a credential entry shown to a user.
    /// </summary>
    public class CredentialEntryDetails
    {
        public string Domain { get; set; }

        public string Password { get; set; }

        public string UserName { get; set; }
    }
}
