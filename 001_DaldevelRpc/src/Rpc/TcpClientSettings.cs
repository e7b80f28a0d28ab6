/*
 * Chooses a plain or a secure TCP connection. A non-null secure hostname makes Connect use
 * TcpConnection.ConnectSecure with both names. The two-argument constructor leaves it null, which
 * gives a plain connection.
 */
using System.Net.Sockets;
using Daldevel.Rpc.Transport;

namespace Daldevel.Rpc.Rpc {
    public class TcpClientSettings : ClientSettings {

        public string SecureHostname { get; }
        public string Hostname { get; }
        public int Port { get; }

        public bool IsSecure => SecureHostname != null;

        public TcpClientSettings(string hostname, int port) : this(null, hostname, port) {
        }

        public TcpClientSettings(string secureHostname, string hostname, int port) {

            SecureHostname = secureHostname;
            Hostname = hostname;
            Port = port;
        }

        internal override BaseConnection Connect() {

            if (IsSecure) {
                return TcpConnection.ConnectSecure(SecureHostname, Hostname, Port);
            }
            else {
                return TcpConnection.Connect(Hostname, Port);
            }
        }
    }
}
