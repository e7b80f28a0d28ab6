/*
 * Describes the Radmin Viewer connection type, mapping host, domain, user name and password
 * directly onto connection.Radmin fields. Credentials and the credential repository are supported,
 * but connection overrides are not. Custom open is enabled, and PrepareCustomOpen puts the Radmin
 * settings into Connect mode. Open sessions are found by the radmin process name. The getters read
 * the fields directly, while the setters ignore a null connection.
 */
using Daldevel.RemoteDesktopManager.Data;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class RadminConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public const string APPLICATION_FILE_NAME = "radmin.exe";
        public const string APPLICATION_NAME = "Radmin Viewer";
        /// <summary>
        /// GetOpenedConnections searches running processes for this name.
        /// </summary>
        public const string PROCESS_NAME = "radmin";

        public RadminConnectionTypeDescriptor()
            : base(BusinessResources.ConnectionType_Radmin, ConnectionType.Radmin, SvgNames.Radmin)
        {
            SupportCredentials = true;
            SupportCredentialRepository = true;
            SupportConnectionOverrides = false;
            SupportCustomOpen = true;
            SupportHostRepository = HostTypeManager.IsRepositorySupported;

            this.RegisterInstallationPaths();
        }

        public override string GetHost(Connection connection)
        {
            return connection.Radmin.Host;
        }

        public override string GetHostDomain(Connection connection)
        {
            return connection.Radmin.Domain;
        }

        public override string GetHostPassword(Connection connection, bool resolving = true)
        {
            return connection.Radmin.Password;
        }

        public override string GetHostUserName(Connection connection)
        {
            return connection.Radmin.Username;
        }

        public override OpenedConnection[] GetOpenedConnections()
        {
            return base.GetOpenedConnectionsFromProcess(PROCESS_NAME);
        }

        public override bool PrepareCustomOpen(Connection connection)
        {
            // Every custom open forces Connect mode, replacing any stored mode, and always reports
            // success.
            connection.Radmin.Mode = RadminMode.Connect;
            return true;
        }

        public override void SetHost(Connection connection, string host)
        {
            if (connection == null)
                return;
            connection.Radmin.Host = host;
        }

        public override void SetHostDomain(Connection connection, string domain)
        {
            if (connection == null)
                return;
            connection.Radmin.Domain = domain;
        }

        public override bool SetHostPassword(Connection connection, string password)
        {
            // A null connection returns false; otherwise the password is stored and the method
            // returns true.
            if (connection == null)
                return false;
            connection.Radmin.Password = password;
            return true;
        }

        public override void SetHostUserName(Connection connection, string username)
        {
            if (connection == null)
                return;
            connection.Radmin.Username = username;
        }

        private void RegisterInstallationPaths()
        {
        }
    }
}
