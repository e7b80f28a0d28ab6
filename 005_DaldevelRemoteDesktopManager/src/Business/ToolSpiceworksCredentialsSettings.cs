using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Settings of tool spiceworks credentials settings entries, kept on the entry.
    /// </summary>
    public class ToolSpiceworksCredentialsSettings
    {
        public string CredentialConnectionID { get; set; }
    }
}
