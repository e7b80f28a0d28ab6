using System;
using System.Threading;
using Daldevel.Rpc.Rpc;
using Gdk;

namespace Daldevel.NativeSessions
{
    /// <summary>
    /// The sandboxed RDP program that <see cref="RDPProcess"/> starts with "&lt;port&gt; &lt;id&gt;": it
    /// connects back to the session's RPC server on loopback and serves <see cref="IRDPClientProxy"/>
    /// over an <see cref="RDPSession"/> that draws into the shared buffer named by the ID.
    /// </summary>
    internal static class Program
    {
        private static void Main(string[] args)
        {
            var client = new Rpc.Rpc.Client(new TcpClientSettings("127.0.0.1", int.Parse(args[0])));
            var session = new RDPSession { IPCContainer = true, IPCContainderID = args[1] };
            client.OnDisconnection += peer => Environment.Exit(0);
            client.RegisterCallee(new RDPClientProxy(session));

            var server = client.InstanciateProxy<RDPServerProxyImplementation>();
            session.OnAuthentication = server.OnAuthentication;
            session.OnRegionUpdated = server.OnRegionUpdated;
            session.OnDesktopSizeChanged = server.OnDesktopSizeChanged;
            session.ErrorCodeReceived = server.OnErrorCodeReceived;
            session.ServerClipboardChanged = server.OnServerClipboard;
            session.OnDisconnectionCompleted = server.OnDisconnectionCompleted;
            session.OnSetCursor = server.OnSetCursor;
            session.OnDefaultCursor = server.OnDefaultCursor;

            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// The session as the RPC callee: an object that implements IRDPClientProxy alone.
        /// </summary>
        private class RDPClientProxy : IRDPClientProxy
        {
            private readonly RDPSession session;

            public RDPClientProxy(RDPSession session) => this.session = session;

            public RDPConfiguration Configuration { get => session.Configuration; set => session.Configuration = value; }
            public bool IsRunning => session.IsRunning;
            public int Height { get => session.Height; set => session.Height = value; }
            public int Width { get => session.Width; set => session.Width = value; }
            public RDPConnectionResult Connect() => session.Connect();
            public void Disconnect() => session.Disconnect();
            public void SendClipboard(string text) => session.SendClipboard(text);
            public void SendKeyboardInput(Key key, ModifierType state, uint keyValue, ushort hardwareKeycode, bool down) => session.SendKeyboardInput(key, state, keyValue, hardwareKeycode, down);
            public void SendKeyboardInput(uint scanCode, int flags) => session.SendKeyboardInput(scanCode, flags);
            public void SendKeyboardInput(uint hardwareKeycode, bool down) => session.SendKeyboardInput(hardwareKeycode, down);
            public void SendKeyboardInput(char unicodeChar) => session.SendKeyboardInput(unicodeChar);
            public void SendMouseInput(int flags, int x, int y) => session.SendMouseInput(flags, x, y);
            public void StartUpdateProcess() => session.StartUpdateProcess();
        }
    }
}
