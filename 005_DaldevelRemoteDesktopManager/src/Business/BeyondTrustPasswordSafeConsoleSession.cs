using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A session opened on the BeyondTrust Password Safe console.
    /// </summary>
    public class BeyondTrustPasswordSafeConsoleSession
    {
        public string Command { get; set; }

        public string Host { get; set; }

        public string ID { get; set; }

        public string Link { get; set; }

        public int Port { get; set; }

        public BeyondTrustPasswordSafeConsoleRequestStatus Status { get; set; }

        public string Ticket { get; set; }

        public string TicketAtHost { get; set; }
    }
}
