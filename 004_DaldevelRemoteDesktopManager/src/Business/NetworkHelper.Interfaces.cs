using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Daldevel.RemoteDesktopManager.Business
{
    public static partial class NetworkHelper
    {
        /// <summary>
        /// The first IPv4 address of the named interface, or an empty string.
        /// </summary>
        public static string GetIPv4Address(string networkInterface)
        {
            var nic = NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(n => n.Name == networkInterface);
            var address = nic?.GetIPProperties().UnicastAddresses.FirstOrDefault(a => a.Address.AddressFamily == AddressFamily.InterNetwork);
            return address?.Address.ToString() ?? string.Empty;
        }

        /// <summary>
        /// The name of the first interface that is up, is not a loopback and has a gateway, or an
        /// empty string.
        /// </summary>
        public static string GetPrimaryNetworkInterface()
        {
            var nic = NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(n =>
                n.OperationalStatus == OperationalStatus.Up
                && n.NetworkInterfaceType != NetworkInterfaceType.Loopback
                && n.GetIPProperties().GatewayAddresses.Any());
            return nic?.Name ?? string.Empty;
        }
    }
}
