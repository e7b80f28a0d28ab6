using Renci.SshNet;

namespace Daldevel.Protocols
{
    /// <summary>
    /// The SSH library's proxy kinds for the protocol clients' proxy types.
    /// </summary>
    internal static class SshProxies
    {
        public static ProxyTypes ToProxyTypes(ProxyType type)
        {
            switch (type)
            {
                case ProxyType.Socks4:
                case ProxyType.Socks4A:
                    return ProxyTypes.Socks4;

                case ProxyType.Socks:
                case ProxyType.Socks5:
                case ProxyType.Socks5UserPass:
                case ProxyType.Socks5WithResolving:
                    return ProxyTypes.Socks5;

                case ProxyType.Http:
                case ProxyType.HttpTunnel10:
                case ProxyType.HttpTunnel11:
                case ProxyType.TunnelingHttp:
                    return ProxyTypes.Http;

                default:
                    return ProxyTypes.None;
            }
        }
    }
}
