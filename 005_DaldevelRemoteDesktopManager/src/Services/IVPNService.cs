/*
 * Contract for opening, closing and listing VPN connections, built on the generic connection-type
 * service for VPNApplication and VPNTypeDescriptor. forceClose and parameter carry default values,
 * which C# compiles into each call site.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.VPNTypeDescriptors;


namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IVPNService : IBaseConnectionTypeService<VPNApplication ,VPNTypeDescriptor>, IService
    {
        bool CloseVPN(Connection connection, bool forceClose = false);
        string[] GetAllVPNGroupName(Connection[] connections);
        OpenedConnection[] GetOpenedConnections();
        bool IsExcludedType(VPNTypeDescriptor vpnTypeDescriptor);
        bool IsLinkableVPN(Connection connection);
        VpnResult OpenVPN(Connection connection, OpenConnectionParameter parameter = null);
        void ShowWaitVPN(int waitTime);
    }
}
