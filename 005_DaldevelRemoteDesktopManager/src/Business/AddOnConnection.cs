using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Settings of add on entries, kept on the entry.
    /// </summary>
    public class AddOnConnection
    {
        public string Properties { get; set; }
    }
}
