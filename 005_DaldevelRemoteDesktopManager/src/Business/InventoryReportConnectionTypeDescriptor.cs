/*
 * Maps the generic host, domain, user name and password accessors onto connection.InventoryReport
 * for the built-in inventory report entry. The constructor places it in the misc category and lets
 * it run embedded with credentials, a credential repository and connection overrides. It turns off
 * external launch, fullscreen and ping. There is no override for the port or for setting the host,
 * so those fall back to the ConnectionTypeDescriptor base. Every setter returns early on a null
 * connection.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class InventoryReportConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        #region Constructors

        public InventoryReportConnectionTypeDescriptor()
            : base(BusinessResources.ConnectionType_InventoryReport, ConnectionType.InventoryReport, SvgNames.InventoryReport)
        {
            ConnectionCategory = ConnectionCategory.Misc;
            IsMisc = true;
            SupportExternal = false;
            SupportEmbedded = true;
            SupportFullscreen = false;
            SupportPing = false;
            SupportConnectionOverrides = true;
            SupportCredentialRepository = true;
            SupportCredentials = true;
            SupportBuiltIn = true;
            // Host repository support is read from HostTypeManager once, when the descriptor is
            // constructed.
            SupportHostRepository = HostTypeManager.IsRepositorySupported;
        }

        #endregion

        public override string[] Keywords => new[] { "INVENTORY", "REMOTE", "INFORMATION" };

        #region Overrides of ConnectionTypeDescriptor

        public override string GetHost(Connection connection)
        {
            // The host is read as stored, with no port trimming.
            return connection.InventoryReport.Host;
        }

        public override string GetHostDomain(Connection connection)
        {
            return connection.InventoryReport.Domain;
        }

        public override string GetHostPassword(Connection connection, bool resolving = true)
        {
            return connection.InventoryReport.Password;
        }

        public override string GetHostUserName(Connection connection)
        {
            // The null-conditional yields null for a null connection, whereas the other getters
            // here would throw on one.
            return connection?.InventoryReport.UserName;
        }

        public override string GetParameter(Connection connection)
        {
            // This type never supplies a parameter, so callers always get an empty string, never
            // null.
            return string.Empty;
        }

        public override void SetHostDomain(Connection connection, string domain)
        {
            if (connection == null)
            {
                return;
            }

            connection.InventoryReport.Domain = domain;
        }

        public override bool SetHostPassword(Connection connection, string password)
        {
            if (connection == null)
            {
                // False for a null connection signals that no password was stored.
                return false;
            }

            connection.InventoryReport.Password = password;
            return true;
        }

        public override void SetHostUserName(Connection connection, string userName)
        {
            if (connection == null)
            {
                return;
            }

            connection.InventoryReport.UserName = userName;
        }

        #endregion
    }
}
