/*
 * Describes the gateway connection type. It keeps host, domain, user name and password in the
 * gateway fields of the connection's RDP details instead of in a settings object of its own. The
 * type cannot be opened, embedded or run externally, but it supports credentials, the credential
 * repository and overrides. Getters return null and setters return early for a null connection;
 * SetHostPassword returns false in that case and true after storing.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class GatewayConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public GatewayConnectionTypeDescriptor()
            : base(BusinessResources.ConnectionType_Gateway, ConnectionType.Gateway, Managers.SvgNames.Gateway)
        {
            this.SupportConnectionOverrides = true;
            this.SupportCredentialRepository = true;
            this.SupportCredentials = true;
            this.SupportEmbedded = false;
            this.SupportExternal = false;
            this.ConnectionSubCategory = ConnectionRemoteConnectionCategory.Standard;
            // Host repository support is taken from HostTypeManager rather than fixed.
            this.SupportHostRepository = Managers.HostTypeManager.IsRepositorySupported;
            this.SupportOpen = false;
        }

        public override string[] Keywords
        {
            get
            {
                // A new single-item array is returned on each read.
                return new[] { "RDP" };
            }
        }

        public override string GetHost(Connection connection)
        {
            if (connection is null)
            {
                return null;
            }

            return connection.RDP.GatewayHostname;
        }

        public override string GetHostDomain(Connection connection)
        {
            if (connection is null)
            {
                return null;
            }

            return connection.RDP.GatewayDomain;
        }

        public override string GetHostPassword(Connection connection, bool resolving = true)
        {
            if (connection is null)
            {
                return null;
            }

            return connection.RDP.GatewayPassword;
        }

        public override string GetHostUserName(Connection connection)
        {
            if (connection is null)
            {
                return null;
            }

            return connection.RDP.GatewayUserName;
        }

        public override string GetParameter(Connection connection)
        {
            // The parameter shown for the entry is the same GatewayHostname value that GetHost
            // returns.
            return connection.RDP.GatewayHostname;
        }

        public override void SetHost(Connection connection, string host)
        {
            if (connection is null)
            {
                return;
            }

            connection.RDP.GatewayHostname = host;
        }

        public override void SetHostDomain(Connection connection, string domain)
        {
            if (connection is null)
            {
                return;
            }

            connection.RDP.GatewayDomain = domain;
        }

        public override bool SetHostPassword(Connection connection, string password)
        {
            if (connection is null)
            {
                return false;
            }

            // Null or empty passwords are stored as given; only a null connection makes the result
            // false.
            connection.RDP.GatewayPassword = password;
            return true;
        }

        public override void SetHostUserName(Connection connection, string userName)
        {
            if (connection is null)
            {
                return;
            }

            connection.RDP.GatewayUserName = userName;
        }
    }
}
