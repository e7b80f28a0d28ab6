/*
 * Wraps PingManager for reachability checks, local address lookup, host resolution and wake-up.
 * Only ResolveHostIP adds behaviour of its own; every other member returns the manager's value
 * unchanged.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Services
{
    public class PingService : IPingService
    {
        public string LocalIP
        {
            get
            {
                return PingManager.LocalIP;
            }
        }

        public string ServiceName
        {
            get
            {
                return "PingService";
            }
        }

        public bool IsOnline(IsOnlineParameter parameters)
        {
            return PingManager.IsOnline(parameters);
        }

        public bool IsUrlOnline(string url)
        {
            return PingManager.IsUrlOnline(url);
        }

        /// <summary>
        /// Passes true as PingManager's second argument, and this wrapper never varies it.
        /// </summary>
        public string ResolveHostIP(string host)
        {
            var addr = PingManager.ResolveHostIP(host, true);
            // A null address from PingManager becomes string.Empty, so this method returns a
            // string in every case. Otherwise it returns the address's ToString text.
            if (addr == null)
            {
                return string.Empty;
            }

            return addr.ToString();
        }


        public bool WakeUp(Connection connection)
        {
            return PingManager.WakeUp(connection);
        }
    }
}
