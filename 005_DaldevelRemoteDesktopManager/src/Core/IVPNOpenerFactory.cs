/*
 * A service that returns a VPNOpener for a descriptor. Add-on VPN descriptors have their own
 * method, separate from plain VPNTypeDescriptor ones.
 */
using Daldevel.RemoteDesktopManager.Business.VPNOpeners;
using Daldevel.RemoteDesktopManager.Business.VPNTypeDescriptors;
using Daldevel.RemoteDesktopManager.Services;

namespace Core
{
    public interface IVPNOpenerFactory : IService
    {
        VPNOpener OpenerForAddOnVPNTypeDescriptor(AddOnVPNTypeDescriptor addOnVPNTypeDescriptor);
        VPNOpener OpenerForVPNTypeDescriptor(VPNTypeDescriptor vpnTypeDescriptor);
    }
}
