/*
 * Describes the deprecated ScreenConnect connection type, whose host, user name and password are
 * read and written directly on connection.ScreenConnect. GetHost, GetHostExtended and GetParameter
 * all return the same stored host. Overrides and both repositories are supported.
 */
using Daldevel.RemoteDesktopManager.Data;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class ScreenConnectConnectionTypeDescriptor : ConnectionTypeDescriptor
    {

        public ScreenConnectConnectionTypeDescriptor()
            : base(BusinessResources.ConnectionType_ScreenConnect, ConnectionType.ScreenConnect, SvgNames.ScreenConnect)
        {
            this.SupportConnectionOverrides = true;
            this.SupportCredentialRepository = true;
            this.SupportCredentials = true;
            this.SupportHostRepository = HostTypeManager.IsRepositorySupported;
            IsDeprecated = true;
        }

        public override string GetHost(Connection connection)
        {
            return connection.ScreenConnect.Host;
        }

        public override string GetHostExtended(Connection connection)
        {
            return connection.ScreenConnect.Host;
        }

        public override string GetHostPassword(Connection connection, bool resolving = true)
        {
            return connection.ScreenConnect.Password;
        }

        public override string GetHostUserName(Connection connection)
        {
            return connection.ScreenConnect.UserName;
        }

        public override string GetParameter(Connection connection)
        {
            return connection.ScreenConnect.Host;
        }

        public override void SetHost(Connection connection, string host)
        {
            connection.ScreenConnect.Host = host;
        }

        public override bool SetHostPassword(Connection connection, string password)
        {
            connection.ScreenConnect.Password = password;
            // Always reports success after storing the password.
            return true;
        }

        public override void SetHostUserName(Connection connection, string userName)
        {
            // An empty user name never clears one already stored. Example: with "admin" stored,
            // input "" keeps "admin"; with nothing stored, input null stores null.
            if (string.IsNullOrEmpty(userName) && !string.IsNullOrEmpty(connection.ScreenConnect.UserName))
                return;

            connection.ScreenConnect.UserName = userName;
        }
    }
}
