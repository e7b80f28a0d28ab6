#if !MAC
using System.Windows.Forms;
#endif
#region

using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

#endregion

namespace Daldevel.RemoteDesktopManager.Business
{
    public class DamewareConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public const string APPLICATION_FILE_NAME = "DWRCC.exe";
        public const string APPLICATION_NAME = "DameWare Mini Remote Control";
        public const string DEFAULT_PATH = @"SolarWinds\DameWare Remote Support";
        public const string PROCESS_NAME = "dwrcc";

        public DamewareConnectionTypeDescriptor() : base(BusinessResources.ConnectionType_Dameware, ConnectionType.Dameware, SvgNames.Dameware)
        {
            SupportEmbedded = true;
            SupportConnectionOverrides = true;
            SupportHostRepository = HostTypeManager.IsRepositorySupported;

            RegisterInstallationPaths();
        }

        public override string GetHost(Connection connection)
        {
            return connection.Dameware.Host;
        }

        public override string GetHostDomain(Connection connection)
        {
            return connection.Dameware.Domain;
        }

        public override string GetHostPassword(Connection connection, bool resolving = true)
        {
            return connection.Dameware.Password;
        }

        public override OpenedConnection[] GetOpenedConnections()
        {
            return GetOpenedConnectionsFromProcess(PROCESS_NAME);
        }

        public override void SetHost(Connection connection, string host)
        {
            if (connection == null)
            {
                return;
            }

            connection.Dameware.Host = host;
        }

        public override void SetHostDomain(Connection connection, string domain)
        {
            connection.Dameware.Domain = domain;
        }

        public override bool SetHostPassword(Connection connection, string password)
        {
            connection.Dameware.Password = password;
            return true;
        }

        public override void SetHostUserName(Connection connection, string userName)
        {
            connection.Dameware.UserName = userName;
        }

        private void RegisterInstallationPaths()
        {
        }
    }
}
