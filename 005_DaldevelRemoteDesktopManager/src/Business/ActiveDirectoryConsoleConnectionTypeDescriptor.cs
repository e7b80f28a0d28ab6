/*
 * Describes one connection type whose host, domain, user name and password live in the
 * connection's ActiveDirectoryConsole settings, so each getter and setter reads or writes exactly
 * one field of that object. The constructor fixes what the type supports: embedded but not
 * external sessions, credentials, a credential repository and connection overrides. Host
 * repository support is taken from HostTypeManager when the descriptor is built.
 */
using Daldevel.RemoteDesktopManager.Properties;
using System.Windows.Forms;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class ActiveDirectoryConsoleConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public ActiveDirectoryConsoleConnectionTypeDescriptor() : base(BusinessResources.ConnectionType_ADConsole, ConnectionType.ActiveDirectoryConsole, SvgNames.ActiveDirectoryConsole)
        {
            SupportConnectionOverrides = true;
            SupportConnectionOverrides = true;
            SupportCredentialRepository = true;
            SupportCredentials = true;
            SupportEmbedded = true;
            SupportExternal = false;
            // Read once here, so a later change to HostTypeManager.IsRepositorySupported does not
            // reach a descriptor that was already built.
            SupportHostRepository = HostTypeManager.IsRepositorySupported;
        }

        public override string[] Keywords
        {
            // A new array is built on each call, so a caller that changes it does not affect later
            // lookups.
            get { return new string[] { "AD", "MICROSOFT" }; }
        }

        public override string GetHost(Connection connection)
        {
            // A null connection gives null here instead of throwing; the other accessors read
            // connection.ActiveDirectoryConsole directly and need a non-null connection.
            if (connection == null)
            {
                return null;
            }
            return connection.ActiveDirectoryConsole.Host;
        }

        public override string GetHostDomain(Connection connection)
        {
            return connection.ActiveDirectoryConsole.Domain;
        }

        public override string GetHostPassword(Connection connection, bool resolving = true)
        {
            return connection.ActiveDirectoryConsole.Password;
        }

        public override string GetHostUserName(Connection connection)
        {
            return connection.ActiveDirectoryConsole.UserName;
        } 

        public override string GetParameter(Connection connection)
        {
            // The launch parameter is the stored host alone, with no credentials or options added.
            return connection.ActiveDirectoryConsole.Host;
        }

        public override void SetHost(Connection connection, string host)
        {
            if (connection == null)
            {
                return;
            }
            connection.ActiveDirectoryConsole.Host = host;
        }

        public override void SetHostDomain(Connection connection, string domain)
        {
            connection.ActiveDirectoryConsole.Domain = domain;
        }

        public override bool SetHostPassword(Connection connection, string password)
        {
            connection.ActiveDirectoryConsole.Password = password;
            // The value is stored unconditionally, so true is always returned to tell the caller
            // the password was kept.
            return true;
        }

        public override void SetHostUserName(Connection connection, string userName)
        {
            connection.ActiveDirectoryConsole.UserName = userName;
        }
    }
}
