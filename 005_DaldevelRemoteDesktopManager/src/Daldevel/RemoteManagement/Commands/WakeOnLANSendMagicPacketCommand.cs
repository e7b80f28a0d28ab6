/*
 * Exposes the Wake-on-LAN send as a named remote command: Execute hands its parameters straight to
 * WakeOnLANManager.SendMagicPacket and returns null, as there is no result to report.
 */
#region

using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using static Daldevel.RemoteDesktopManager.Managers.WakeOnLANManager;

#endregion

namespace Daldevel.RemoteManagement.Commands
{
    public class WakeOnLANSendMagicPacketCommand : IRemoteCommand<object, SendMagicPacketParameters>
    {
        public string Name { get => RemoteCommands.WakeOnLANSendMagicPacket; }

        public object Execute(ConnectionContext context, SendMagicPacketParameters parameters)
        {
            WakeOnLANManager.SendMagicPacket(parameters);
            return null;
        }
    }
}
