/*
 * Maps the generic accessors for a proxy tunnel onto connection.ProxyTunnel, with the host in
 * ProxyHost and the port in ProxyPort. GetDefaultPort picks the HTTP or SOCKS default from the
 * proxy type. SetHostPort ignores negative ports, so a host text with no port leaves the stored
 * one in place. SetHostWithPort stores the host text unchanged, then routes the parsed port
 * through SetHostPort. The constructor enables embedded and pre-connect use, logon without
 * credentials and a forced close of the external log.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using RemoteDesktopManager.AddOn;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class ProxyTunnelConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        /// <summary>
        /// This is the default port returned by GetDefaultPort for HTTP proxies.
        /// </summary>
        public const int HTTP_DEFAULT_PORT = 80;
        /// <summary>
        /// This is the default port returned by GetDefaultPort for every proxy type other than
        /// Http.
        /// </summary>
        public const int SOCKS_DEFAULT_PORT = 1080;


        #region Constructors

        public ProxyTunnelConnectionTypeDescriptor()
            : base(BusinessResources.VPNApplication_ProxyTunnel, ConnectionType.ProxyTunnel, SvgNames.ProxyTunnel)
        {
            SupportEmbedded = true;
            SupportPreConnect = true;
            SupportLogCloseExternal = ConnectionLogCloseMode.ConnectionRdcmanForceClose;
            SupportNoCredentialLogon = true;
            SupportHostRepository = HostTypeManager.IsRepositorySupported;
        }

        #endregion

        public override string[] Keywords=> new[] { "PROXY", "SOCKS", "TUNNEL" };

        #region Overrides of ConnectionTypeDescriptor

        public override int GetDefaultPort(Connection connection)
        {
            // Only Http gets port 80; any other ProxyType value falls through to 1080.
            if (connection.ProxyTunnel.ProxyType == ProxyTunnelType.Http)
            {
                return HTTP_DEFAULT_PORT;
            }

            return SOCKS_DEFAULT_PORT;
        }

        public override string GetHost(Connection connection)
        {
            // ProxyHost is returned as stored. After SetHostWithPort it may still include the port
            // text.
            return connection.ProxyTunnel.ProxyHost;
        }

        public override string GetHostPassword(Connection connection, bool resolving = true)
        {
            return connection.ProxyTunnel.Password;
        }

        public override int GetHostPort(Connection connection)
        {
            // The port is read from ProxyTunnel.ProxyPort, which SetHostPort writes.
            return connection.ProxyTunnel.ProxyPort;
        }

        public override string GetHostUserName(Connection connection)
        {
            return connection.ProxyTunnel.Username;
        }

        public override void SetHost(Connection connection, string host)
        {
            if (connection == null)
            {
                return;
            }

            connection.ProxyTunnel.ProxyHost = host;
        }

        public override bool SetHostPassword(Connection connection, string password)
        {
            if (connection == null)
            {
                return false;
            }

            connection.ProxyTunnel.Password = password;
            return true;
        }

        public override void SetHostPort(Connection connection, int port)
        {
            if (connection == null)
            {
                return;
            }

            // A negative port is dropped and the previous ProxyPort is kept. For example, a -1
            // from SetHostWithPort leaves the port unchanged.
            if (port < 0)
            {
                return;
            }

            // Zero passes the check above and is stored.
            connection.ProxyTunnel.ProxyPort = port;
        }

        public override void SetHostUserName(Connection connection, string username)
        {
            if (connection == null)
            {
                return;
            }

            connection.ProxyTunnel.Username = username;
        }

        public override void SetHostWithPort(Connection connection, string host)
        {
            // The whole text, port included, goes into ProxyHost unchanged.
            SetHost(connection, host);
            // The port is parsed with -1 as ExtractPort's second argument. If -1 comes back,
            // SetHostPort's negative check keeps the old ProxyPort.
            SetHostPort(connection, BusinessHelper.ExtractPort(host, -1));
        }

        #endregion
    }
}
