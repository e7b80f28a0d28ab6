/*
 * Describes the native SSH tunnel type, which stores host, domain, user name and password in a
 * terminal settings object rather than in the VPN section. A private helper picks that object from
 * the VPN's UseUnifiedVPN flag, and every accessor goes through the helper. The type also supports
 * a dynamic port, which it stores as the source port of the first port forward. A null connection
 * makes the getters return null and the setters do nothing.
 */
using Daldevel.RemoteDesktopManager.Business.VPNOpeners;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Business.VPNTypeDescriptors
{
    public class NativeSshVPNTypeDescriptor : VPNTypeDescriptor
    {
        public NativeSshVPNTypeDescriptor() : base(BusinessResources.VPNApplication_SSHNative, SvgNames.Ssh)
        {
            Category = VPNTypeCategory.Tunnel;
            SupportHostRepository = HostTypeManager.IsRepositorySupported;
        }

        public override VPNApplication Application => VPNApplication.NativeSSH;

        public override bool SupportCredentials => true;

        /// <summary>
        /// Dynamic port support is what makes SetDynamicPort below meaningful for this type.
        /// </summary>
        public override bool SupportDynamicPort => true;

        public override string GetDomain(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }

            return GetTerminal(connection).Domain;
        }

        public override string GetHost(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }

            return GetTerminal(connection).Host;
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

            return GetTerminal(connection).Password;
        }

        public override string GetUserName(Connection connection)
        {

            if (connection == null)
            {
                return null;
            }

            return GetTerminal(connection).Username;
        }

        public override void SetDomain(Connection connection, string domain)
        {
            if (connection == null)
            {
                return;
            }

            GetTerminal(connection).Domain = domain;
        }

        /// <summary>
        /// Ignores a port that is zero or negative, and does nothing when the terminal has no port
        /// forwards. Otherwise only the first forward changes: for example, port 1080 with two
        /// forwards sets PortForwards[0].SourcePort to 1080 and leaves the second forward as it
        /// was.
        /// </summary>
        public override void SetDynamicPort(Connection vpn, int port)
        {
            if (port <= 0)
            {
                return;
            }

            if (ArrayUtils.IsNullOrEmpty(GetTerminal(vpn).PortForwards))
            {
                return;
            }
            GetTerminal(vpn).PortForwards[0].SourcePort = port;
        }

        public override void SetHost(Connection connection, string host)
        {
            if (connection == null)
            {
                return;
            }

            GetTerminal(connection).Host = host;
        }

        public override void SetPassword(Connection connection, string password)
        {
            if (connection == null)
            {
                return;
            }

            GetTerminal(connection).Password = password;
        }

        public override void SetUserName(Connection connection, string userName)
        {
            if (connection == null)
            {
                return;
            }

            GetTerminal(connection).Username = userName;
        }

        /// <summary>
        /// Returns TerminalMac when the VPN section does not use unified VPN, and Terminal when it
        /// does. Every getter and setter here goes through this choice, so changing UseUnifiedVPN
        /// changes which settings are read and written. The connection and its VPN section must not
        /// be null.
        /// </summary>
        private TerminalConnection GetTerminal(Connection connection)
        {
            if (!connection.VPN.UseUnifiedVPN)
            {
                return connection.TerminalMac;
            }
            return connection.Terminal;
        }
    }
}
