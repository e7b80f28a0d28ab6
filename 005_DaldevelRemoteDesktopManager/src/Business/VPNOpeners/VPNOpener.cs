/*
 * Base contract for VPN openers: each one reports its application, opens a connection into a
 * VpnResult and closes it by name. The subtype defaults to an empty string.
 */
namespace Daldevel.RemoteDesktopManager.Business.VPNOpeners
{
    public abstract class VPNOpener
    {
        public abstract VPNApplication Application { get; }
        public abstract bool Close(string vpnName, Connection vpn);
        public abstract VpnResult Open(Connection vpn, OpenConnectionParameter parameter = null);
        public virtual string ApplicationSubType => string.Empty;
    }
}
