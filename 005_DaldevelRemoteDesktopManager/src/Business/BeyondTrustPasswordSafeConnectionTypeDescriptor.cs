/*
 * Describes the password safe console connection type and maps the generic host accessors onto the
 * connection's BeyondTrustPasswordSafeConsole settings. The constructor turns on connection
 * overrides, credential repository and credentials support, and sets IsExcludedFromFree. It takes
 * host repository support from HostTypeManager when the descriptor is built. Each get and set pair
 * reads or writes the matching field of that settings object: host, domain, user name or password.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class BeyondTrustPasswordSafeConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public BeyondTrustPasswordSafeConnectionTypeDescriptor() :
            base(BusinessResources.ConnectionType_BeyondTrustPasswordSafe, ConnectionType.BeyondTrustPasswordSafe, SvgNames.BeyondTrustPasswordSafe)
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

        /// <summary>
        /// A null connection yields an empty string here. The resolving flag is not consulted.
        /// </summary>
        public override string GetHostPassword(Connection connection, bool resolving = true)
        {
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

        /// <summary>
        /// Returns false without writing when the connection or its console settings are missing,
        /// so the caller can tell whether the password was stored.
        /// </summary>
        public override bool SetHostPassword(Connection connection, string password)
        {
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
