using System;
using System.Net;
using Daldevel.NativeSessions;
using Daldevel.Rpc.Rpc;
using Xunit;
using RpcClient = Daldevel.Rpc.Rpc.Client;

namespace Tests
{
    public class NativeSessionRpcTests
    {
        [Fact]
        public void ChildAuthenticationReachesServerProxyCallbackOnLoopback()
        {
            // The session's side, as RDPProcess.Launch sets it up.
            var server = new Server(new TcpServerSettings(IPAddress.Loopback, 0));
            var serverProxy = new RDPServerProxy();
            string seenUsername = null;
            serverProxy.OnAuthenticationCallback = (ref string username, ref string password, ref string domain) =>
            {
                seenUsername = username;
                password = "secret";
                domain = "CORP";
                return true;
            };
            server.RegisterCallee(serverProxy);

            // The child's side.
            var client = new RpcClient(new TcpClientSettings("127.0.0.1", server.Port));
            try
            {
                var proxy = client.InstanciateProxy<RDPServerProxyImplementation>();
                string user = "alice", pass = string.Empty, dom = string.Empty;

                Assert.True(proxy.OnAuthentication(ref user, ref pass, ref dom));
                Assert.Equal("alice", seenUsername);
                Assert.Equal("alice", user);
                Assert.Equal("secret", pass);
                Assert.Equal("CORP", dom);
            }
            finally
            {
                client.Close();
            }
        }
    }
}
