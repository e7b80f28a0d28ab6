using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Settings of toolilo credentials settings entries, kept on the entry.
    /// </summary>
    public class ToolILOCredentialsSettings
    {
        public string CredentialConnectionID { get; set; }
    }
}
