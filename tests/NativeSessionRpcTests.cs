using System;
using System.Net;
using System.Reflection;
using Daldevel.NativeSessions;
using Daldevel.Rpc.Proxy;
using Daldevel.Rpc.Rpc;
using Xunit;
using RpcClient = Daldevel.Rpc.Rpc.Client;

namespace Tests
{
    /// <summary>
    /// The RDP child process's side of IRDPServerProxy: each call goes over the RPC link.
    /// </summary>
    public class ChildRDPServerProxy : IRDPServerProxy
    {
        private readonly IProxyCallbackHandler handler;

        public ChildRDPServerProxy(IProxyCallbackHandler handler) => this.handler = handler;

        private object Call(string name, MethodBase method, params object[] parameters) =>
            handler.HandleProxyCallback("IRDPServerProxy", name, parameters, method);

        public bool OnAuthentication(ref string username, ref string password, ref string domain)
        {
            var parameters = new object[] { username, password, domain };
            var result = (bool)handler.HandleProxyCallback("IRDPServerProxy", "OnAuthentication", parameters, MethodBase.GetCurrentMethod());
            username = (string)parameters[0];
            password = (string)parameters[1];
            domain = (string)parameters[2];
            return result;
        }

        public void OnDisconnectionCompleted() => Call("OnDisconnectionCompleted", MethodBase.GetCurrentMethod());
        public void OnRegionUpdated(int x, int y, int width, int height) => Call("OnRegionUpdated", MethodBase.GetCurrentMethod(), x, y, width, height);
        public void OnDesktopSizeChanged(int width, int height) => Call("OnDesktopSizeChanged", MethodBase.GetCurrentMethod(), width, height);
        public void OnErrorCodeReceived(int code) => Call("OnErrorCodeReceived", MethodBase.GetCurrentMethod(), code);
        public void OnServerClipboard(string text) => Call("OnServerClipboard", MethodBase.GetCurrentMethod(), text);
        public void OnNewCursor(uint id, long data, int x, int y, int w, int h, int hotX, int hotY) => Call("OnNewCursor", MethodBase.GetCurrentMethod(), id, data, x, y, w, h, hotX, hotY);
        public Int64 OnFreeCursor(uint id) => (Int64)Call("OnFreeCursor", MethodBase.GetCurrentMethod(), id);
        public void OnSetCursor(uint id) => Call("OnSetCursor", MethodBase.GetCurrentMethod(), id);
        public void OnDefaultCursor() => Call("OnDefaultCursor", MethodBase.GetCurrentMethod());
    }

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
                var proxy = client.InstanciateProxy<ChildRDPServerProxy>();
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
