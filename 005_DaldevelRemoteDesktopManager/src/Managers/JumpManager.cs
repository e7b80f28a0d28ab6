namespace Daldevel.RemoteDesktopManager.Managers
{
    using System.Collections.Generic;
    using Daldevel.RemoteDesktopManager.Business;

    /// <summary>
    /// Sessions opened through a Jump host (a session relayed by the agent of another RDP session,
    /// over an RDP virtual channel). The views that carry such a session report when their virtual
    /// channel opens and closes; messages may only be sent on an opened channel.
    /// </summary>
    public static class JumpManager
    {
        private static readonly HashSet<IJumpClient> openedChannels = new HashSet<IJumpClient>();

        /// <summary>
        /// Whether this client can open sessions through a Jump host. It cannot: no session view
        /// here provides the RDP virtual channel the Jump agent talks on, so the Jump commands
        /// stay hidden.
        /// </summary>
        public static bool IsSupported => false;

        public static bool IsChannelOpened(IJumpClient client)
        {
            if (client == null)
            {
                return false;
            }

            lock (openedChannels)
            {
                return openedChannels.Contains(client);
            }
        }

        public static void ChannelOpened(IJumpClient client)
        {
            if (client == null)
            {
                return;
            }

            lock (openedChannels)
            {
                openedChannels.Add(client);
            }
        }

        public static void ChannelClosed(IJumpClient client)
        {
            if (client == null)
            {
                return;
            }

            lock (openedChannels)
            {
                openedChannels.Remove(client);
            }
        }
    }
}
