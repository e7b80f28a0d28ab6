/*
 * Presents the static VPNManager as a service for opening and closing VPNs for a connection,
 * finding type descriptors, and listing group names and opened connections, with every call
 * forwarded unchanged to the manager.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.VPNTypeDescriptors;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Services
{
    public class VPNService : IVPNService
    {
        public VPNTypeDescriptor[] Descriptors => VPNManager.Descriptors;

        public string ServiceName => "VPNService";

        /// <summary>
        /// The base interface wants IConnectionTypeDescriptor[]; this returns what the typed
        /// Descriptors property returns, through array covariance and without copying.
        /// </summary>
        IConnectionTypeDescriptor[] IBaseConnectionTypeService.Descriptors => Descriptors;

        /// <summary>
        /// forceClose defaults to false; its effect is decided by the manager.
        /// </summary>
        public bool CloseVPN(Connection connection, bool forceClose = false)
        {
            return VPNManager.CloseVPN(connection, forceClose);
        }

        public VPNTypeDescriptor Find(VPNApplication connectionType, string connectionSubType)
        {
            return VPNManager.Find(connectionType, connectionSubType);
        }

        public string[] GetAllVPNGroupName(Connection[] connections)
        {
            return VPNManager.GetAllVPNGroupName(connections);
        }

        public OpenedConnection[] GetOpenedConnections()
        {
            return VPNManager.GetOpenedConnections();
        }

        public bool IsExcludedType(VPNTypeDescriptor vpnTypeDescriptor)
        {
            return VPNManager.IsExcludedType(vpnTypeDescriptor);
        }

        public bool IsLinkableVPN(Connection connection)
        {
            return VPNManager.IsLinkableVPN(connection);
        }

        public VpnResult OpenVPN(Connection connection, OpenConnectionParameter parameter = null)
        {
            return VPNManager.OpenVPN(connection, parameter);
        }

        public void ShowWaitVPN(int waitTime)
        {
            // Only the wait time is exposed; the manager's second argument is always null here.
            VPNManager.ShowWaitVPN(waitTime, null);
        }
    }
}
