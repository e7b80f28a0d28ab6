/*
 * Describes the Root entry, a System-category item that cannot be opened, embedded, run externally
 * or full screen, or pinged. It keeps only a domain, user name and password in connection.Root,
 * and no host. For a null connection the getters return an empty string, the setters do nothing,
 * and SetHostPassword returns false.
 */
using Daldevel.RemoteDesktopManager.Data;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class RootTypeDescriptor : ConnectionTypeDescriptor
    {
        public RootTypeDescriptor()
            : base(BusinessResources.ConnectionType_Root, ConnectionType.Root, SvgNames.Root)
        {
            this.SupportOpen = false;
            this.SupportExternal = false;
            this.SupportEmbedded = false;
            this.SupportFullscreen = false;
            this.SupportPing = false;
            this.ConnectionCategory = ConnectionCategory.System;
        }

        public override string GetHostDomain(Connection connection)
        {
            if (connection == null)
                return string.Empty;

            return connection.Root.Domain;
        }

        public override string GetHostPassword(Connection connection, bool resolving = true)
        {
            if (connection == null)
                return string.Empty;

            return connection.Root.Password;
        }

        public override string GetHostUserName(Connection connection)
        {
            if (connection == null)
                return string.Empty;

            return connection.Root.UserName;
        }

        public override string GetParameter(Connection connection)
        {
            // Returns an empty string for every connection, including null, because nothing is
            // read.
            return string.Empty;
        }

        public override void SetHostDomain(Connection connection, string domain)
        {
            if (connection == null)
                return;

            connection.Root.Domain = domain;
        }

        public override bool SetHostPassword(Connection connection, string password)
        {
            if (connection == null)
                return false;

            connection.Root.Password = password;
            // Returns true whenever the connection is not null.
            return true;
        }

        public override void SetHostUserName(Connection connection, string userName)
        {
            if (connection == null)
                return;

            connection.Root.UserName = userName;
        }
    }
}
