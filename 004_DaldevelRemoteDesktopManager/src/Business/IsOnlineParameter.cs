using System.Net;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// What PingManager.IsOnline checks: the host (and port), the method, how many pings and how
    /// long each waits. A host alone is pinged once; with a port, the port is tried.
    /// </summary>
    public class IsOnlineParameter
    {
        public IsOnlineParameter(string host)
        {
            Host = host;
            Method = PingConnectionMethod.Ping;
            PacketCount = 1;
            PingTimeout = OptionManager.Options.PingTimeout;
        }

        public IsOnlineParameter(string host, int port)
            : this(host)
        {
            Port = port;
            Method = PingConnectionMethod.ScanCommonPort;
        }

        public string Host { get; set; }

        public PingConnectionMethod Method { get; set; }

        public int PacketCount { get; set; }

        /// <summary>
        /// Milliseconds each ping waits for its reply.
        /// </summary>
        public int PingTimeout { get; set; }

        public int Port { get; set; }

        /// <summary>
        /// The host's address once resolved, so that repeated pings resolve it only once.
        /// </summary>
        public IPAddress ResolvedHostIP { get; set; }
    }
}
