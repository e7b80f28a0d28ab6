using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Settings of credentials password list settings entries, kept on the entry.
    /// </summary>
    public class CredentialsPasswordListSettings
    {
        public int Length { get; set; }
    }
}
