/*
 * Describes a connection type excluded from the free edition whose host, domain, user name and
 * password are stored in connection.BeyondTrustPasswordSafeConsole, with one getter and one setter
 * per field. It supports credentials, a credential repository and connection overrides, and takes
 * host repository support from HostTypeManager once, at construction.
 */
using Daldevel.RemoteDesktopManager.Properties;
using System.Windows.Forms;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class BeyondTrustPasswordSafeConsoleConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public BeyondTrustPasswordSafeConsoleConnectionTypeDescriptor() : base(BusinessResources.ConnectionType_BeyondTrustPasswordSafeConsole, ConnectionType.BeyondTrustPasswordSafeConsole, SvgNames.BeyondTrustPasswordSafeConsole)
        {
            SupportConnectionOverrides = true;
            SupportCredentialRepository = true;
            SupportCredentials = true;
            IsExcludedFromFree = true;
            SupportHostRepository = HostTypeManager.IsRepositorySupported;
        }

        public override string GetHost(Connection connection)
        {
            return connection.BeyondTrustPasswordSafeConsole.Host;
        }

        public override string GetHostDomain(Connection connection)
        {
            return connection.BeyondTrustPasswordSafeConsole.Domain;
        }

        public override string GetHostPassword(Connection connection, bool resolving = true)
        {
            // A null connection yields an empty string here rather than null; the other accessors
            // need a non-null connection and settings object.
            if (connection == null)
            {
                return string.Empty;
            }
            return connection.BeyondTrustPasswordSafeConsole.Password;
        }

        public override string GetHostUserName(Connection connection)
        {
            return connection.BeyondTrustPasswordSafeConsole.UserName;
        }

        public override void SetHost(Connection connection, string host)
        {
            connection.BeyondTrustPasswordSafeConsole.Host = host;
        }

        public override void SetHostDomain(Connection connection, string domain)
        {
            connection.BeyondTrustPasswordSafeConsole.Domain = domain;
        }

        public override bool SetHostPassword(Connection connection, string password)
        {
            // The null-conditional check covers both a null connection and missing settings; false
            // reports that nothing was stored, true that the password was written.
            if (connection?.BeyondTrustPasswordSafeConsole == null)
            {
                return false;
            }

            connection.BeyondTrustPasswordSafeConsole.Password = password;
            return true;
        }

        public override void SetHostUserName(Connection connection, string userName)
        {
            connection.BeyondTrustPasswordSafeConsole.UserName = userName;
        }
    }
}
