/*
 * Reports internet connectivity as a constant true, and gets the IPv4 address of the primary
 * network interface by chaining two helper calls.
 */
using Daldevel.RemoteDesktopManager.Managers;
using System.Net.NetworkInformation;

namespace Daldevel.RemoteDesktopManager.Business
{
    public static partial class NetworkHelper
    {
        public static bool IsInternetConnected => true;

        public static string GetPrimaryIPv4Address()
        {
            return GetIPv4Address(GetPrimaryNetworkInterface());
        }
    }
}
