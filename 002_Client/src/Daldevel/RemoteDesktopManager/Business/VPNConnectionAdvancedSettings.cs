namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The VPN values edited in the advanced settings dialog, held apart from the entry until
    /// the VPN page is saved.
    /// </summary>
    public class VPNConnectionAdvancedSettings
    {
        public VPNConnectionAdvancedSettings(Connection connection)
        {
            this.PingCustomHost = connection.VPN.PingCustomHost;
            this.PingCustomPort = connection.VPN.PingCustomPort;
            this.DetectNetworkAdapterName = connection.VPN.DetectNetworkAdapterName;
        }

        public string DetectNetworkAdapterName { get; set; }

        public string PingCustomHost { get; set; }

        public int PingCustomPort { get; set; }

        public void SaveToConnection(Connection connection)
        {
            connection.VPN.PingCustomHost = this.PingCustomHost;
            connection.VPN.PingCustomPort = this.PingCustomPort;
            connection.VPN.DetectNetworkAdapterName = this.DetectNetworkAdapterName;
        }
    }
}
