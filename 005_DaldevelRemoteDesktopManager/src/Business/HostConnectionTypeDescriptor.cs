/*
 * Describes the generic host connection type, a desktop-category entry that can open embedded or
 * external and supports credentials, the credential repository and overrides. Host, domain, user
 * name and password are read and written directly through the connection's HostDetails. Getters
 * return null and setters return early for a null connection. SetHostPassword returns false in
 * that case and true after storing.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class HostConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public HostConnectionTypeDescriptor()
            : base(BusinessResources.ConnectionType_Host, ConnectionType.Host, SvgNames.Host)
        {
            this.SupportConnectionOverrides = true;
            this.ConnectionCategory = ConnectionCategory.Desktop;
            this.SupportCredentialRepository = true;
            this.SupportCredentials = true;
            this.SupportEmbedded = true;
            this.SupportExternal = true;
            // The host repository is switched off for this type, while several other descriptors
            // take that setting from HostTypeManager.IsRepositorySupported.
            this.SupportHostRepository = false;
            this.ConnectionSubCategory = ConnectionRemoteConnectionCategory.Standard;
        }

        public override string[] Keywords
        {
            get
            {
                // A new array is returned on each read.
                return new[] { "COMPUTER", "PC", "SERVER" };
            }
        }

        public override string GetHost(Connection connection)
        {
            if (connection is null)
            {
                return null;
            }

            return connection.HostDetails.Host;
        }

        public override string GetHostDomain(Connection connection)
        {
            if (connection is null)
            {
                return null;
            }

            return connection.HostDetails.Domain;
        }

        public override string GetHostPassword(Connection connection, bool resolving = true)
        {
            if (connection is null)
            {
                return null;
            }

            return connection.HostDetails.Password;
        }

        public override string GetHostUserName(Connection connection)
        {
            if (connection is null)
            {
                return null;
            }

            return connection.HostDetails.UserName;
        }

        public override string GetParameter(Connection connection)
        {
            // The parameter is the bare Host value, the same one GetHost returns.
            return connection.HostDetails.Host;
        }

        public override void SetHost(Connection connection, string host)
        {
            if (connection is null)
            {
                return;
            }

            connection.HostDetails.Host = host;
        }

        public override void SetHostDomain(Connection connection, string domain)
        {
            if (connection is null)
            {
                return;
            }

            connection.HostDetails.Domain = domain;
        }

        public override bool SetHostPassword(Connection connection, string password)
        {
            if (connection is null)
            {
                return false;
            }

            // Null or empty values are stored as given.
            connection.HostDetails.Password = password;
            return true;
        }

        public override void SetHostUserName(Connection connection, string userName)
        {
            if (connection is null)
            {
                return;
            }

            connection.HostDetails.UserName = userName;
        }
    }
}
