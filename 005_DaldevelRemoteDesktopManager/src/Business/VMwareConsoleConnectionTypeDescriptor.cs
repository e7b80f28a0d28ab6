/*
 * Describes a console connection type that uses the same connection.VMWare settings as the main
 * virtual machine descriptor, so editing the host or credentials through either type changes the
 * same fields. Its launch parameter is always the server, whatever Application is set to.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    public class VMwareConsoleConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public VMwareConsoleConnectionTypeDescriptor() : base(Properties.BusinessResources.ConnectionType_VMWareConsole, ConnectionType.VMWareConsole, Managers.SvgNames.VMWare)
        {
            SupportConnectionOverrides = true;
            ConnectionCategory = ConnectionCategory.VM;
            SupportCredentialRepository = true;
            SupportCredentials = true;
            SupportBuiltIn = true;

            SupportHostRepository = Daldevel.RemoteDesktopManager.Managers.HostTypeManager.IsRepositorySupported;
        }

        /// <summary>
        /// Only GetHost and SetHost guard against a null connection, and GetHost returns null for
        /// it; the credential accessors and GetParameter dereference connection directly.
        /// </summary>
        public override string GetHost(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }

            return connection.VMWare.Server;
        }

        public override string GetHostPassword(Connection connection, bool resolving = true)
        {
            return connection.VMWare.Password;
        }

        public override string GetHostUserName(Connection connection)
        {
            return connection.VMWare.UserName;
        }

        public override string GetParameter(Connection connection)
        {
            return connection.VMWare.Server;
        }

        public override void SetHost(Connection connection, string host)
        {
            if (connection == null)
            {
                return;
            }

            connection.VMWare.Server = host;
        }

        /// <summary>
        /// Always returns true once the password is assigned.
        /// </summary>
        public override bool SetHostPassword(Connection connection, string password)
        {
            connection.VMWare.Password = password;
            return true;
        }

        public override void SetHostUserName(Connection connection, string userName)
        {
            connection.VMWare.UserName = userName;
        }
    }
}
