// Stands in for the management client of the Daldevel proxy server (its protocol is not
// available): Ping checks that the proxy accepts a TCP connection on its port.
using System;
using System.Net.Sockets;

namespace Daldevel.RemoteDesktopManager.Business.ProxyServer
{
    public class ServerManagementClient
    {
        private const int PingTimeout = 5000;

        private readonly string server;
        private readonly int port;

        /// <summary>
        /// The application information is what the real client announces itself with; the
        /// reachability check needs none.
        /// </summary>
        public ServerManagementClient(ClientApplicationInfo applicationInfo, string server, int port)
        {
            this.server = server;
            this.port = port;
        }

        /// <summary>
        /// Throws when the proxy cannot be reached within five seconds.
        /// </summary>
        public void Ping()
        {
            using (var client = new TcpClient())
            {
                if (!client.ConnectAsync(this.server, this.port).Wait(PingTimeout))
                {
                    throw new TimeoutException($"{this.server}:{this.port} did not answer.");
                }
            }
        }
    }
}
