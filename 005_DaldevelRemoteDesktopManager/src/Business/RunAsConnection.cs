using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Settings of run as entries, kept on the entry.
    /// </summary>
    public class RunAsConnection
    {
        public string CredentialConnectionID { get; set; }
    }
}
