/*
 * Maps the generic accessors onto connection.Intel, where host, port, user name and password are
 * separate fields. SetHost and SetHostPort keep the host bare and the port in Port, and
 * GetHostWithPort joins the two only when a port is set. SetHostWithPort stores its text without
 * splitting. IsOfType matches on the connection type alone. The constructor turns on embedded,
 * built-in, ping and after-disconnect support, and turns off external use and connection
 * overrides.
 */
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class IntelAMTConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        #region Constructors

        public IntelAMTConnectionTypeDescriptor()
            : base(BusinessResources.ConnectionType_IntelAMT, ConnectionType.IntelAMT, Managers.SvgNames.IntelAMT)
        {
            SupportAfterDisconnectEvent = true;
            SupportExternal = false;
            SupportEmbedded = true;
            SupportPing = true;
            SupportBuiltIn = true;
            SupportConnectionOverrides = false;
            SupportHostRepository = Managers.HostTypeManager.IsRepositorySupported;
        }

        #endregion

        public override string[] Keywords => new[] { "VPRO" };

        #region Overrides of ConnectionTypeDescriptor

        public override string GetHost(Connection connection)
        {
            // TrimPort is applied on read too, so a Host stored with a port through
            // SetHostWithPort still comes back bare.
            return BusinessHelper.TrimPort(connection.Intel.Host);
        }

        public override string GetHostPassword(Connection connection, bool resolving = true)
        {
            return connection.Intel.Password;
        }

        public override int GetHostPort(Connection connection)
        {
            return connection.Intel.Port;
        }

        public override string GetHostUserName(Connection connection)
        {
            return connection.Intel.Username;
        }

        public override string GetHostWithPort(Connection connection)
        {
            // A Port of zero or below counts as "no port". For example, Host "amt1" with Port 0
            // gives "amt1", while Port 443 gives "amt1:443".
            if (connection.Intel.Port > 0)
            {
                return connection.Intel.Host + ":" + connection.Intel.Port;
            }

            return connection.Intel.Host;
        }

        public override bool IsOfType(ConnectionType connectionType, string connectionSubType)
        {
            // The sub type argument is ignored, so any sub type matches as long as the main type
            // is IntelAMT.
            return ConnectionType == connectionType;
        }

        public override void SetHost(Connection connection, string host)
        {
            if (connection == null)
            {
                return;
            }

            // A port in the given host text is dropped here and Port is left unchanged;
            // SetHostPort is the way to change it.
            connection.Intel.Host = BusinessHelper.TrimPort(host);
        }

        public override bool SetHostPassword(Connection connection, string password)
        {
            if (connection == null)
            {
                // False tells the caller that nothing was stored.
                return false;
            }

            connection.Intel.Password = password;

            return true;
        }

        public override void SetHostPort(Connection connection, int port)
        {
            if (connection == null)
            {
                return;
            }

            // This rebuilds "host:port" from the bare host and then passes it through SetHost,
            // which trims the port again. The port is kept in the Port field instead.
            SetHost(connection, BusinessHelper.BuildHost(BusinessHelper.TrimPort(connection.Intel.Host), port));
            // This assignment is the one that records the port; GetHostPort and GetHostWithPort
            // read it back from here.
            connection.Intel.Port = port;
        }

        public override void SetHostUserName(Connection connection, string userName)
        {
            if (connection == null)
            {
                return;
            }

            connection.Intel.Username = userName;
        }

        public override void SetHostWithPort(Connection connection, string host)
        {
            if (connection == null)
            {
                return;
            }

            // The host text is stored as given without splitting, and the Port field is not
            // touched.
            connection.Intel.Host = host;
        }

        #endregion
    }
}
