/*
 * Supplies the opener for Wayk Bastion connections, which treats the connection as already open.
 * Closing does nothing and reports success, and opening builds a successful result from the given
 * connection without starting anything.
 */
using Daldevel.RemoteDesktopManager.Business.VPNOpeners;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business.VPNOpeners
{
    public class VPNExistingWaykBastionOpener : VPNOpener
    {
        public override VPNApplication Application => VPNApplication.WaykBastion;

        public override bool Close(string vpnName, Connection vpn)
        {
            return true;
        }

        /// <summary>
        /// Passes the same connection as both of the first two result arguments and its name as the
        /// third, and flags the result as successful.
        /// </summary>
        public override VpnResult Open(Connection connection, OpenConnectionParameter parameter = null)
        {
            // The connection was already opened
            return new VpnResult(connection, connection, connection.Name, true, null, Application, ApplicationSubType);
        }
    }
}
