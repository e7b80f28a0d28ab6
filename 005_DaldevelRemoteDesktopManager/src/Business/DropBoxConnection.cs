using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Settings of drop box entries, kept on the entry.
    /// </summary>
    public class DropBoxConnection
    {
        public string Email { get; set; }
    }
}
