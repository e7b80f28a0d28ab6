/*
 * Describes the VPN connection type: the features it supports, its search keywords, and how host,
 * domain, user name and password are read and written. The class stores none of these values
 * itself. Each accessor first looks up a VPNTypeDescriptor through VPNService.Find, using the
 * connection's VPN Application and ApplicationSubType, and then passes the call on to it. When the
 * lookup finds nothing, the getters return null, the void setters do nothing and SetHostPassword
 * returns false. Open connections and missing add-on detection also go through VPNService.
 */
using System.Windows.Forms;
using Daldevel.RemoteDesktopManager.Business.VPNTypeDescriptors;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Business
{
    [CoreLibClass]
    public class VPNConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        /// <summary>
        /// HostTypeManager.IsRepositorySupported is read once, here, so a later change to it does
        /// not reach a descriptor that already exists.
        /// </summary>
        public VPNConnectionTypeDescriptor() : base(Properties.BusinessResources.ConnectionType_VPN, ConnectionType.VPN, SvgNames.VPN)
        {
            SupportExternal = true;
            SupportPreConnect = true;
            SupportCredentialRepository = true;
            SupportCredentials = true;
            SupportConnectionOverrides = true;
            ConnectionSubCategory = ConnectionRemoteConnectionCategory.EncryptedTunnel;
            SupportLogCloseExternal = global::RemoteDesktopManager.AddOn.ConnectionLogCloseMode.Disabled;

            SupportHostRepository = HostTypeManager.IsRepositorySupported;
        }

        /// <summary>
        /// Each read builds a new array, so a caller that changes it does not affect later reads.
        /// </summary>
        public override string[] Keywords => new string[] { "IPSEC", "CISCO", "SONICWALL", "NORTEL", "NCP", "OPENVPN", "SHREW", "FORTI", "JUNIPER" };

        public override string GetHost(Connection connection)
        {
            // The getters and setters below all repeat this lookup on every call, and nothing is
            // cached between calls. The connection and its VPN part are used without a null check.
            VPNTypeDescriptor vpnTypeDescriptor = VPNService.Find(connection.VPN.Application, connection.VPN.ApplicationSubType);
            return vpnTypeDescriptor?.GetHost(connection);
        }

        public override string GetHostDomain(Connection connection)
        {
            VPNTypeDescriptor vpnTypeDescriptor = VPNService.Find(connection.VPN.Application, connection.VPN.ApplicationSubType);
            return vpnTypeDescriptor?.GetDomain(connection);
        }

        public override string GetHostPassword(Connection connection, bool resolving = true)
        {
            VPNTypeDescriptor vpnTypeDescriptor = VPNService.Find(connection.VPN.Application, connection.VPN.ApplicationSubType);
            return vpnTypeDescriptor?.GetPassword(connection);
        }

        public override string GetHostUserName(Connection connection) 
        {
            VPNTypeDescriptor vpnTypeDescriptor = VPNService.Find(connection.VPN.Application, connection.VPN.ApplicationSubType);
            return vpnTypeDescriptor?.GetUserName(connection);
        }

        public override string[] GetMissingAddOnID(Connection connection)
        {
            // Returns null for a null connection or a non-VPN connection. It returns the sub type
            // only when no VPN descriptor matches and that sub type is a GUID (checked by IsGuid).
            // For example, an unknown GUID sub type gives a one-element array holding that GUID.
            if ((connection == null) || (connection.ConnectionType != ConnectionType.VPN))
                return null;
            
            if(VPNService.Find(connection.VPN.Application, connection.VPN.ApplicationSubType) == null && connection.VPN.ApplicationSubType.IsGuid())
                return new []{connection.VPN.ApplicationSubType};

            return null;
        }

        public override OpenedConnection[] GetOpenedConnections()
        {
            return VPNService.GetOpenedConnections();
        }

        public override string GetParameter(Connection connection)
        {
            // Returns the descriptor's host, so the parameter shown for a VPN connection is the
            // same value that GetHost returns.
            VPNTypeDescriptor vpnTypeDescriptor = VPNService.Find(connection.VPN.Application, connection.VPN.ApplicationSubType);
            return vpnTypeDescriptor?.GetHost(connection);
        }

        public override void SetHost(Connection connection, string host)
        {
            VPNTypeDescriptor vpnTypeDescriptor = VPNService.Find(connection.VPN.Application, connection.VPN.ApplicationSubType);
            vpnTypeDescriptor?.SetHost(connection, host);
        }

        public override void SetHostDomain(Connection connection, string domain)
        {
            VPNTypeDescriptor vpnTypeDescriptor = VPNService.Find(connection.VPN.Application, connection.VPN.ApplicationSubType);
            vpnTypeDescriptor?.SetDomain(connection, domain);
        }

        public override bool SetHostPassword(Connection connection, string password)
        {
            VPNTypeDescriptor vpnTypeDescriptor = VPNService.Find(connection.VPN.Application, connection.VPN.ApplicationSubType);

            // Reports false so the caller can tell that the password was not stored because no VPN
            // descriptor was found.
            if (vpnTypeDescriptor == null)
                return false;

            vpnTypeDescriptor.SetPassword(connection, password);
            return true;
        }

        public override void SetHostUserName(Connection connection, string userName)
        {
            VPNTypeDescriptor vpnTypeDescriptor = VPNService.Find(connection.VPN.Application, connection.VPN.ApplicationSubType);
            vpnTypeDescriptor?.SetUserName(connection, userName);
        }

        public override string TypeName(Connection connection)
        {
            // When the connection's VPN descriptor is found, the base name gets " - " and the
            // descriptor's DisplayName added. Otherwise, and for a null connection, the base name
            // is returned as is.
            string name = base.TypeName(connection);
            
            if (connection != null)
            {
                VPNTypeDescriptor vpnTypeDescriptor = VPNService.Find(connection.VPN.Application, connection.VPN.ApplicationSubType);

                if (vpnTypeDescriptor != null)
                    name += " - " + vpnTypeDescriptor.DisplayName; 
            }

            return name; 
        }
    }
}
