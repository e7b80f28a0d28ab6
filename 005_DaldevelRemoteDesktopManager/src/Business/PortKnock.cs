using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A port knock sent before a session opens: host, port and protocol.
    /// </summary>
    public class PortKnock
    {
        public int Port { get; set; }

        public PortKnockProtocolType ProtocolType { get; set; }

        public int SortPriority { get; set; }
    }
}
