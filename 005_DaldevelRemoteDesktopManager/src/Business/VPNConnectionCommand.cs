using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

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

        /// <summary>
        /// The command run once the VPN is connected: for a route, the route to add through the
        /// gateway (the VPN's own address when asked); otherwise the command given, when enabled.
        /// </summary>
        public string GetAfterConnectCommand(string vpnGateway)
        {
            if (VPNConnectionCommandType == VPNConnectionCommandType.VPNRoute)
            {
                var command = "ip route add " + GetRouteDestination() + " via " + (RouteIsGatewayVpnIp ? vpnGateway : RouteGateway);
                if (!string.IsNullOrEmpty(RouteMetric))
                {
                    command += " metric " + RouteMetric;
                }

                if (!string.IsNullOrEmpty(RouteInterface))
                {
                    command += " dev " + RouteInterface;
                }

                return command;
            }

            return IsAfterConnectCommandEnabled ? AfterConnect : string.Empty;
        }

        /// <summary>
        /// The command run before the VPN disconnects: for a route, the route to remove.
        /// </summary>
        public string GetBeforeDisconnectCommand(string vpnGateway)
        {
            if (VPNConnectionCommandType == VPNConnectionCommandType.VPNRoute)
            {
                return "ip route del " + GetRouteDestination();
            }

            return IsBeforeDisconnectCommandEnabled ? BeforeDisconnect : string.Empty;
        }

        /// <summary>
        /// The route's address with the length of its mask (255.255.255.0 gives /24).
        /// </summary>
        private string GetRouteDestination()
        {
            int prefix = 32;
            if (!string.IsNullOrEmpty(RouteMask) && IPAddress.TryParse(RouteMask, out var mask))
            {
                prefix = mask.GetAddressBytes().Sum(b => Convert.ToString(b, 2).Count(c => c == '1'));
            }

            return RouteIP + "/" + prefix;
        }
    }
}
