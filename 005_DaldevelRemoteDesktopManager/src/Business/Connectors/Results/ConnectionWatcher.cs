/*
 * Pairs an opened connection's result with an optional VPN result and an optional LogTicketNumber,
 * and stamps the moment of construction as StartDate.
 */
using System;

namespace Daldevel.RemoteDesktopManager.Business.Connectors.Results
{
    public class ConnectionWatcher
    {
        public ConnectionWatcher(ConnectionResult connectionResult, VpnResult vpnResult = null, String logTicketNumber = null)
        {
            ConnectionResult = connectionResult;
            VpnResult = vpnResult;
            // Local clock time from DateTime.Now, not UTC.
            StartDate = DateTime.Now;
            LogTicketNumber = logTicketNumber;
        }

        public ConnectionResult ConnectionResult { get; private set; }

        public DateTime StartDate { get; private set; }

        public string LogTicketNumber { get; set; }

        public VpnResult VpnResult { get; private set; }
    }
}
