using System.Collections.Generic;
using System.Net;
using System.Reflection;
using System.Threading;
using Daldevel.NativeSessions;
using Daldevel.Rpc.Attributes;
using Daldevel.Rpc.Proxy;
using Daldevel.Rpc.Rpc;
using RpcClient = Daldevel.Rpc.Rpc.Client;
using Xunit;

namespace Tests
{
    [Rpc("ICalculator")]
    public interface ICalculator
    {
        int Add(int a, int b);
        string Join(string[] parts, string separator);
    }

    public class Calculator : ICalculator
    {
        public int Add(int a, int b) => a + b;
        public string Join(string[] parts, string separator) => string.Join(separator, parts);
    }

    public class CalculatorProxy : ICalculator
    {
        private readonly IProxyCallbackHandler handler;

        public CalculatorProxy(IProxyCallbackHandler handler) => this.handler = handler;

        public int Add(int a, int b) =>
            (int)handler.HandleProxyCallback("ICalculator", "Add", new object[] { a, b }, MethodBase.GetCurrentMethod());

        public string Join(string[] parts, string separator) =>
            (string)handler.HandleProxyCallback("ICalculator", "Join", new object[] { parts, separator }, MethodBase.GetCurrentMethod());
    }

    public class RpcTests
    {
        [Fact]
        public void ClientCallsProcedureServedByServerCallee()
        {
            var server = new Server(new TcpServerSettings(IPAddress.Loopback, 0));
            server.RegisterCallee(new Calculator());
            var client = new RpcClient(new TcpClientSettings("127.0.0.1", server.Port));
            try
            {
                var proxy = client.InstanciateProxy<CalculatorProxy>();

                Assert.Equal(5, proxy.Add(2, 3));
                Assert.Equal("a-b-c", proxy.Join(new[] { "a", "b", "c" }, "-"));
            }
            finally
            {
                client.Close();
            }
        }

        [Fact]
        public void ServerCallsProcedureServedByCalleeTheClientRegistersLater()
        {
            // As the sandboxed RDP session: the server serves its own callee and takes its proxy
            // of the child's interface before the child registers the callee behind it, and calls
            // it as soon as the registration reaches it (a race, so tried several times).
            for (var i = 0; i < 100; i++)
            {
                var server = new Server(new TcpServerSettings(IPAddress.Loopback, 0));
                server.RegisterCallee(new RDPServerProxy());
                var proxy = server.InstanciateProxy<CalculatorProxy>();
                var registered = new ManualResetEventSlim();
                server.OnRegister += (peer, name) => registered.Set();
                var client = new RpcClient(new TcpClientSettings("127.0.0.1", server.Port));
                try
                {
                    var registering = System.Threading.Tasks.Task.Run(() => client.RegisterCallee(new Calculator()));
                    registered.Wait();

                    Assert.Equal(5, proxy.Add(2, 3));
                    registering.Wait();
                }
                finally
                {
                    client.Close();
                }
            }
        }

        /// <summary>
        /// A server that drops the connection instead of answering the handshake: the client is
        /// not made.
        /// </summary>
        [Fact]
        public void ClientWhoseHandshakeFailsIsNotMade()
        {
            var listener = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var dropping = System.Threading.Tasks.Task.Run(() =>
            {
                using (var peer = listener.AcceptTcpClient())
                {
                    peer.GetStream().Read(new byte[64], 0, 64);
                }
            });
            try
            {
                Assert.Throws<System.InvalidOperationException>(() => new RpcClient(new TcpClientSettings("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port)));
            }
            finally
            {
                dropping.Wait();
                listener.Stop();
            }
        }

        /// <summary>
        /// A client that drops the connection instead of sending its handshake: the server reports
        /// the failed handshake.
        /// </summary>
        [Fact]
        public void ServerReportsAHandshakeTheClientDrops()
        {
            var server = new Server(new TcpServerSettings(IPAddress.Loopback, 0));
            var errors = new List<string>();
            var connected = new ManualResetEventSlim();
            server.OnError += (peer, message) => errors.Add(message);
            server.OnConnection += peer => connected.Set();

            new System.Net.Sockets.TcpClient("127.0.0.1", server.Port).Close();

            Assert.True(connected.Wait(10000));
            Assert.Contains("Handshake failed", errors);
        }

        [Fact]
        public void CallWithoutCalleeReportsRemoteError()
        {
            var server = new Server(new TcpServerSettings(IPAddress.Loopback, 0));
            var client = new RpcClient(new TcpClientSettings("127.0.0.1", server.Port));
            var errors = new List<string>();
            client.OnError += (peer, message) => errors.Add(message);
            try
            {
                var proxy = client.InstanciateProxy<CalculatorProxy>();

                Assert.Equal(0, proxy.Add(2, 3));
                Assert.Contains(errors, e => e.Contains("ICalculator.Add") && e.Contains("from remote peer"));
            }
            finally
            {
                client.Close();
            }
        }
    }
}
