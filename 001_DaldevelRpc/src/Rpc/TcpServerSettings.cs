/*
 * Holds the local address and port a TCP listener binds to. Giving a certificate makes IsSecure
 * true, and CreateListener then passes the certificate on to build a secure listener.
 */
using System.Net;
using System.Security.Cryptography.X509Certificates;
using Daldevel.Rpc.Transport;

namespace Daldevel.Rpc.Rpc {
    public class TcpServerSettings : ServerSettings {
        
        public X509Certificate Certificate { get; }
        public IPAddress LocalAddress { get; }

        public bool IsSecure => Certificate != null;
        public int Port { get; }

        /// <summary>
        /// The certificate defaults to null, which gives a plain listener.
        /// </summary>
        public TcpServerSettings(IPAddress localAddress, int port, X509Certificate certificate = null) {

            LocalAddress = localAddress;
            Port = port;
            Certificate = certificate;
        }

        internal override ConnectionListener CreateListener() {

            if (IsSecure) {
                return new ConnectionListener(new TcpConnectionListener(LocalAddress, Port, Certificate));
            }
            else {
                return new ConnectionListener(new TcpConnectionListener(LocalAddress, Port));
            }
        }
    }
}
