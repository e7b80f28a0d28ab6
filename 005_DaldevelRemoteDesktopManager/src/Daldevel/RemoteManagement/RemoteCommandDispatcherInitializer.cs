/*
 * Initialize registers one new WakeOnLANSendMagicPacketCommand instance with
 * RemoteCommandDispatcher each time it is called.
 */
#region

using Daldevel.RemoteDesktopManager.Business;
using static Daldevel.RemoteDesktopManager.Managers.WakeOnLANManager;

#endregion

namespace Daldevel.RemoteManagement
{
    public static class RemoteCommandDispatcherInitializer
    {
        public static void Initialize()
        {
            RemoteCommandDispatcher.Register(new Commands.WakeOnLANSendMagicPacketCommand());
        }
    }
}
