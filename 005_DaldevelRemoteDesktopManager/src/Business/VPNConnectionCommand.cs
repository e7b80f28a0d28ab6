using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A VPN command with the commands run after it connects and before it disconnects.
    /// </summary>
    public class VPNConnectionCommand
    {
        public string AfterConnect { get; set; }

        public string BeforeDisconnect { get; set; }

        public int Delay { get; set; }

        public bool IsAfterConnectCommandEnabled { get; set; }

        public bool IsBeforeDisconnectCommandEnabled { get; set; }

        public string Name { get; set; }

        public string RouteGateway { get; set; }

        public string RouteIP { get; set; }

        public string RouteInterface { get; set; }

        public bool RouteIsGatewayVpnIp { get; set; }

        public string RouteMask { get; set; }

        public string RouteMetric { get; set; }

        public bool RunAsAdmin { get; set; }

        public bool RunIn64Bits { get; set; }

        public VPNConnectionCommandType VPNConnectionCommandType { get; set; }
    }
}
