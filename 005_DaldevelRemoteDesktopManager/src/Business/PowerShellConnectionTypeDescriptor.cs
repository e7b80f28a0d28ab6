/*
 * Maps the generic host, domain, port, user name and password accessors onto
 * connection.PowerShell, and uses its Command as the launch parameter. Running sessions are found
 * by looking up processes by PROCESS_NAME. The constructor places the type in the misc category
 * and enables pre-connect, external and embedded launch, run-as, credentials and connection
 * overrides, then calls RegisterInstallationPaths. SetHost strips any port from the host, because
 * the port is stored separately in Port. Only SetHost checks for a null connection; the other
 * setters would throw on one.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class PowerShellConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public const string APPLICATION_FILE_NAME = "powershell.exe";
        public const string APPLICATION_NAME = "PowerShell";
        /// <summary>
        /// This is the process name without the ".exe" extension; it is passed to the process
        /// lookup in GetOpenedConnections.
        /// </summary>
        public const string PROCESS_NAME = "powershell";

        #region Constructors

        public PowerShellConnectionTypeDescriptor()
            : base(BusinessResources.ConnectionType_PowerShell, ConnectionType.PowerShell, SvgNames.PowerShell)
        {
            ConnectionCategory = ConnectionCategory.Misc;
            IsMisc = true;
            SupportPreConnect = true;
            SupportExternal = true;
            SupportEmbedded = true;
            SupportCredentialRepository = true;
            SupportCredentials = true;
            SupportBuiltIn = true;
            SupportConnectionOverrides = true;
            SupportRunAs = true;
            SupportHostRepository = HostTypeManager.IsRepositorySupported;
            RegisterInstallationPaths();
        }

        #endregion

        #region Overrides of ConnectionTypeDescriptor

        public override string GetHost(Connection connection)
        {
            return connection.PowerShell.Host;
        }

        public override string GetHostDomain(Connection connection)
        {
            return connection.PowerShell.Domain;
        }

        public override string GetHostPassword(Connection connection, bool resolving = true)
        {
            return connection.PowerShell.Password;
        }

        public override int GetHostPort(Connection connection)
        {
            return connection.PowerShell.Port;
        }

        public override string GetHostUserName(Connection connection)
        {
            return connection.PowerShell.UserName;
        }

        public override OpenedConnection[] GetOpenedConnections()
        {
            // Opened sessions are found by the base helper from processes named PROCESS_NAME.
            return GetOpenedConnectionsFromProcess(PROCESS_NAME);
        }

        public override string GetParameter(Connection connection)
        {
            // The launch parameter is the stored command text.
            return connection.PowerShell.Command;
        }

        public override void SetHost(Connection connection, string host)
        {
            if (connection == null)
            {
                return;
            }

            // The port is trimmed off through BusinessManager.HelperService, so Host stays bare
            // and GetHostPort reads the port from Port.
            connection.PowerShell.Host = BusinessManager.HelperService.TrimPort(host);
        }

        public override void SetHostDomain(Connection connection, string domain)
        {
            // There is no null guard here, unlike SetHost.
            connection.PowerShell.Domain = domain;
        }

        public override bool SetHostPassword(Connection connection, string password)
        {
            connection.PowerShell.Password = password;

            return true;
        }

        public override void SetHostPort(Connection connection, int port)
        {
            // Any integer is stored, negative values included.
            connection.PowerShell.Port = port;
        }

        public override void SetHostUserName(Connection connection, string userName)
        {
            connection.PowerShell.UserName = userName;
        }

        #endregion

        #region Private Methods

        private void RegisterInstallationPaths()
        {
        }



        #endregion
    }
}
