/*
 * Holds the result of opening a VPN for a connection: which connection owns it, the VPN
 * connection, the name, the open and ready flags, the process, the application and its sub type.
 * Everything but DynamicPort and ForceLocalhost is set only through the constructor, where ready
 * defaults to false.
 */
using System.Diagnostics;

namespace Daldevel.RemoteDesktopManager.Business
{
    [CoreLibClass]
    public class VpnResult
    {
        public VpnResult(Connection owner, Connection vpnConnection, string name, bool opened, Process process, VPNApplication application, string applicationSubType, bool ready = false)
        {
            VPNConnection = vpnConnection;
            Owner = owner;
            Name = name;
            Opened = opened;
            Application = application;
            ApplicationSubType = applicationSubType;
            Process = process;
            Ready = ready;
        }

        public VPNApplication Application { get; private set; }

        public string ApplicationSubType { get; private set; }

        public VPNCloseMode CloseMode
        {
            get
            {
                // A result that has no VPN connection falls back to Disconnect. Otherwise the
                // close mode comes from that connection's VPN settings.
                if (VPNConnection == null)
                    return VPNCloseMode.Disconnect;

                return VPNConnection.VPN.CloseMode;
            }
        }

        public int DynamicPort { get; set; }

        public DefaultBoolean ForceLocalhost { get; set; }

        public string Name { get; private set; }

        public bool Opened { get; private set; }

        public Connection Owner { get; private set; }

        public Process Process { get; private set; }

        public bool Ready { get; private set; }

        public Connection VPNConnection { get; private set; }
    }
}
