/*
 * Describes the proxy tunnel type, whose host, user name, password and local port are stored on
 * the connection's ProxyTunnel settings rather than on its VPN section. It overrides no domain
 * members. A null connection makes the getters return null and the setters do nothing. A positive
 * dynamic port becomes the tunnel's local port.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Drawing;
using Image = Daldevel.Drawing.Image;

namespace Daldevel.RemoteDesktopManager.Business.VPNTypeDescriptors
{
    public class ProxyTunnelVPNTypeDescriptor : VPNTypeDescriptor
    {
        public ProxyTunnelVPNTypeDescriptor() : base(BusinessResources.VPNApplication_ProxyTunnel, SvgNames.ProxyTunnel)
        {
            Category = VPNTypeCategory.Tunnel;
            // Host repository support copies HostTypeManager's setting when the descriptor is
            // constructed.
            SupportHostRepository = HostTypeManager.IsRepositorySupported;
        }

        public override VPNApplication Application => VPNApplication.ProxyTunnel;

        public override bool SupportCredentials => true;

        public override bool SupportDynamicPort => true;

        public override string GetHost(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }

            // Reads from ProxyTunnel, not from connection.VPN, so the host is separate from any
            // VPN Name.
            return connection.ProxyTunnel.Host;
        }

        public override OpenedConnection[] GetOpenedConnections()
        {
            return new OpenedConnection[0];
        }

        public override string GetPassword(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }

            return connection.ProxyTunnel.Password;
        }

        public override string GetUserName(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }

            return connection.ProxyTunnel.Username;
        }

        /// <summary>
        /// Zero or negative ports are ignored. For example, 8080 sets ProxyTunnel.LocalPort to
        /// 8080, while 0 leaves the current value. The connection is not null-checked here.
        /// </summary>
        public override void SetDynamicPort(Connection vpn, int port)
        {
            if (port <= 0)
            {
                return;
            }

            vpn.ProxyTunnel.LocalPort = port;
        }

        public override void SetHost(Connection connection, string host)
        {
            if (connection == null)
            {
                return;
            }

            connection.ProxyTunnel.Host = host;
        }

        public override void SetPassword(Connection connection, string password)
        {
            if (connection == null)
            {
                return;
            }

            connection.ProxyTunnel.Password = password;
        }

        public override void SetUserName(Connection connection, string userName)
        {
            if (connection == null)
            {
                return;
            }

            connection.ProxyTunnel.Username = userName;
        }
    }
}
