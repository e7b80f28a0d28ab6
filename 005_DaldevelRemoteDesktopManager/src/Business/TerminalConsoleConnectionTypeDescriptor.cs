/*
 * Maps host, domain, user name and password for the terminal console type onto
 * connection.TerminalConsole, and each accessor except GetParameter guards against a null
 * connection. The launch parameter is the host alone. The host repository flag is read once from
 * HostTypeManager when the descriptor is constructed.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    public class TerminalConsoleConnectionTypeDescriptor : ConnectionTypeDescriptor
    {

        public TerminalConsoleConnectionTypeDescriptor() : base(Properties.BusinessResources.ConnectionType_TerminalConsole, ConnectionType.TerminalConsole, Managers.SvgNames.TerminalServices)
        {
            ConnectionCategory = ConnectionCategory.VM;

            SupportHostRepository = Daldevel.RemoteDesktopManager.Managers.HostTypeManager.IsRepositorySupported;
        }

        #region ConnectionType members

        /// <summary>
        /// A null connection yields null here, while the domain, user name and password getters
        /// yield string.Empty for the same input, so callers should expect either.
        /// </summary>
        public override string GetHost(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }

            return connection.TerminalConsole.Host;
        }

        public override string GetHostDomain(Connection connection)
        {
            if (connection == null)
            {
                return string.Empty;
            }

            return connection.TerminalConsole.Domain;
        }

        public override string GetHostPassword(Connection connection, bool resolving = true)
        {
            if (connection == null)
            {
                return string.Empty;
            }

            return connection.TerminalConsole.Password;
        }

        public override string GetHostUserName(Connection connection)
        {
            if (connection == null)
            {
                return string.Empty;
            }

            return connection.TerminalConsole.UserName;
        }
		
        /// <summary>
        /// Unlike the other accessors this does not check for null, so connection must be non-null.
        /// It returns the stored host unchanged.
        /// </summary>
        public override string GetParameter(Connection connection)
        {
            return connection.TerminalConsole.Host;
        }
		
        /// <summary>
        /// A null connection is silently ignored; the host is stored without any trimming or
        /// validation.
        /// </summary>
        public override void SetHost(Connection connection, string host)
        {
            if (connection == null)
            {
                return;
            }

            connection.TerminalConsole.Host = host;
        }

        public override void SetHostDomain(Connection connection, string domain)
        {
            if (connection == null)
            {
                return;
            }

            connection.TerminalConsole.Domain = domain;
        }

        /// <summary>
        /// Returns false only for a null connection, and then nothing is stored; otherwise the
        /// password is written and true is returned.
        /// </summary>
        public override bool SetHostPassword(Connection connection, string password)
        {
            if (connection == null)
            {
                return false;
            }

            connection.TerminalConsole.Password = password;
            return true;
        }

        public override void SetHostUserName(Connection connection, string userName)
        {
            if (connection == null)
            {
                return;
            }

            connection.TerminalConsole.UserName = userName;
        }

        #endregion
    }
}
