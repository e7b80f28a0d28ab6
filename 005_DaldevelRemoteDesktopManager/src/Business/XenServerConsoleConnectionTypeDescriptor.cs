/*
 * Describes the XenServer console connection type, which runs built in, not externally, and
 * supports credentials and overrides. Host, port, user name and password map directly onto
 * connection.XenServer. Host with port is built from GetHost and the stored port by
 * BusinessManager.HelperService.BuildHost.
 */
using System.Windows.Forms;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Business
{
    [CoreLibClass]
    public class XenServerConsoleConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public XenServerConsoleConnectionTypeDescriptor() : base(Properties.BusinessResources.ConnectionType_XenServer, ConnectionType.XenServer, SvgNames.XenServer)
        {
            SupportConnectionOverrides = true;
            ConnectionCategory = ConnectionCategory.VM;
            SupportConnectionOverrides = true;
            SupportCredentialRepository = true;
            SupportCredentials = true;
            SupportBuiltIn = true;
            SupportExternal = false;

            SupportHostRepository = HostTypeManager.IsRepositorySupported;
        }

        public override string[] Keywords => new string[] { "Citrix", "XenCenter" };
        
        public override string GetHost(Connection connection)
        {
            // Only GetHost and SetHost check for a null connection. The other accessors read
            // connection.XenServer directly.
            if (connection == null)
                return null;

            return connection.XenServer.Host;
        }

        public override string GetHostPassword(Connection connection, bool resolving = true)
        {
            return connection.XenServer.Password;
        }

        public override int GetHostPort(Connection connection)
        {
            return connection.XenServer.Port;
        }

        public override string GetHostUserName(Connection connection)
        {
            return connection.XenServer.UserName;
        }

        public override string GetHostWithPort(Connection connection)
        {
            // The host goes through GetHost, so that method's null check runs first, but
            // connection.XenServer.Port is then read from the connection directly. The host and
            // port are joined by BuildHost.
            return BusinessManager.HelperService.BuildHost(GetHost(connection), connection.XenServer.Port);
        }

        public override string GetParameter(Connection connection)
        {
            // Returns the stored host directly, without going through GetHost.
            return connection.XenServer.Host;
        }

        public override void SetHost(Connection connection, string host)
        {
            if (connection == null)
                return;

            connection.XenServer.Host = host;
        }

        public override bool SetHostPassword(Connection connection, string password)
        {
            connection.XenServer.Password = password;
            return true;
        }

        public override void SetHostUserName(Connection connection, string userName)
        {
            connection.XenServer.UserName = userName;
        }
    }
}
