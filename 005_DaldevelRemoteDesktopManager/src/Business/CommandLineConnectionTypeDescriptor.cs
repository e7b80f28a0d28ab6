#if !MAC
using System.Windows.Forms;
#endif
#region

using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

#endregion

namespace Daldevel.RemoteDesktopManager.Business
{
    public class CommandLineConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public CommandLineConnectionTypeDescriptor() : base(BusinessResources.ConnectionType_CommandLine, ConnectionType.CommandLine, SvgNames.CommandLine)
        {
            ConnectionCategory = ConnectionCategory.Misc;
            IsMisc = true;
            SupportPreConnect = true;
            SupportExternal = true;
            SupportEmbedded = true;
            SupportCredentialRepository = true;
            SupportCredentials = true;
            SupportBuiltIn = true;
            SupportRunAs = true;
            SupportHostRepository = HostTypeManager.IsRepositorySupported;
        }

        public override string[] Keywords
        {
            get { return new[] { "CMD", "DOS" }; }
        }

        public override string GetHost(Connection connection)
        {
            return connection.Cmd.Host;
        }

        public override string GetHostDomain(Connection connection)
        {
            return connection.Cmd.Domain;
        }

        public override string GetHostPassword(Connection connection, bool resolving = true)
        {
            return connection.Cmd.Password;
        }

        public override int GetHostPort(Connection connection)
        {
            return connection.Cmd.Port;
        }

        public override string GetHostUserName(Connection connection)
        {
            return connection.Cmd.UserName;
        }

        public override string GetParameter(Connection connection)
        {
            return connection.CommandLine;
        }

        public override void SetHost(Connection connection, string host)
        {
            if (connection == null)
            {
                return;
            }

            connection.Cmd.Host = host;
        }

        public override void SetHostDomain(Connection connection, string domain)
        {
            if (connection == null)
            {
                return;
            }

            connection.Cmd.Domain = domain;
        }

        public override bool SetHostPassword(Connection connection, string password)
        {
            if (connection == null)
            {
                return false;
            }

            connection.Cmd.Password = password;
            return true;
        }

        public override void SetHostPort(Connection connection, int port)
        {
            if (connection == null)
            {
                return;
            }

            connection.Cmd.Port = port;
        }

        public override void SetHostUserName(Connection connection, string userName)
        {
            if (connection == null)
            {
                return;
            }

            connection.Cmd.UserName = userName;
        }
    }
}
