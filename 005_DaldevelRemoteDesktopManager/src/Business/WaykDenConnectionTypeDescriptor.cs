/*
 * Describes the WaykDen connection type: embedded opening, the desktop sub-category, and a host
 * kept in connection.WaykDen.Host.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class WaykDenConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public WaykDenConnectionTypeDescriptor()
            : base(BusinessResources.ConnectionType_WaykDen, ConnectionType.WaykDen, SvgNames.WaykDen)
        {
            this.SupportEmbedded = true;
            this.ConnectionSubCategory = ConnectionRemoteConnectionCategory.Desktop;
            this.SupportHostRepository = HostTypeManager.IsRepositorySupported;
        }

        public override string GetHost(Connection connection)
        {
            // A null connection is tolerated here: GetHost returns null and SetHost does nothing,
            // instead of throwing.
            if (connection == null) { return null; }
            return connection.WaykDen.Host;
        }

        public override void SetHost(Connection connection, string host)
        {
            if (connection == null) { return;}
            connection.WaykDen.Host = host;
        }
    }
}
