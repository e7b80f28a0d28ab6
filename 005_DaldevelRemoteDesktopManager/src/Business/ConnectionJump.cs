using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Settings of connection jump entries, kept on the entry.
    /// </summary>
    public class ConnectionJump
    {
        public string ConnectionID { get; set; }

        public JumpType JumpType { get; set; }
    }
}
