/*
 * Bridges one local TCP client to a remote WebSocket. The constructor binds a loopback listener
 * and prepares a socket with the binary subprotocol for the server's ticket URL. Start wires the
 * socket events, accepts a single client, connects the socket, then pumps bytes both ways. TCP
 * reads leave as WebSocket frames in StartCheckingMessages, and incoming WebSocket messages are
 * written straight to the client's stream. Socket errors and closes that carry a non-empty message
 * are reported through OnUnexpectedClose, and Dispose closes all three endpoints.
 */
using Daldevel.RemoteDesktopManager.Managers;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using WebSocketSharp;
using WebSocketSharp.Net;
using ErrorEventArgs = WebSocketSharp.ErrorEventArgs;

namespace Daldevel.RemoteDesktopManager.Business.VMware
{
    using Daldevel.RemoteDesktopManager.Kernel;
    public class VMRCWebSocketProxy
    {
        public delegate void ProxyEventHandler(object source, ProxyEventArgs e);

        /// <summary>
        /// The server host fills slot {0} and the ticket fills slot {1}.
        /// </summary>
        private const String WEB_MKS = "wss://{0}/ticket/{1}";

        public VMRCWebSocketProxy(string server, string ticket)
        {
            // Port 0 asks the OS for a free loopback port; read Port after Start has bound the
            // listener.
            this.Listener = new TcpListener(IPAddress.Loopback, 0);
            this.Socket = new WebSocket(string.Format(WEB_MKS, server, ticket), "binary");
            this.Server = server;
        }

        /// <summary>
        /// Yields 0 once Dispose has cleared the listener, because the null carries through to
        /// GetValueOrDefault.
        /// </summary>
        public int Port => ((this.Listener?.LocalEndpoint as IPEndPoint)?.Port).GetValueOrDefault();

        public class ProxyEventArgs : EventArgs
        {
            public ProxyEventArgs(string message)
            {
                Message = message;
            }

            public String Message { get; set; }
        }

        public event ProxyEventHandler OnUnexpectedClose;

        private TcpClient Client { get; set; }

        private TcpListener Listener { get; set; }

        private string Server { get; set; }

        private WebSocket Socket { get; set; }

        /// <summary>
        /// Each endpoint is closed and then nulled, so a second call skips everything.
        /// </summary>
        public void Dispose()
        {
            if (this.Client != null)
            {
                this.Client.Close();
                this.Client = null;
            }
            if (this.Listener != null)
            {
                this.Listener.Stop();
                this.Listener = null;
            }
            if (this.Socket != null)
            {
                this.Socket.Close();
                this.Socket = null;
            }
        }

        public void Start()
        {
            // Every TLS certificate check goes to VerifyCertificateCallback, and the result of the
            // user prompt there decides whether the handshake continues.
            this.Socket.SslConfiguration.ServerCertificateValidationCallback = VerifyCertificateCallback;
            this.Socket.SslConfiguration.EnabledSslProtocols = SslProtocols.Tls | SslProtocols.Tls11 | SslProtocols.Tls12;
            // Handlers are attached here, before Connect runs in the background task, so no
            // message or close is missed.
            this.Socket.OnMessage += (sender, e) => { this.SendMessageToTcp(e.RawData); };

            this.Socket.OnError += (sender, e) => { LogSafe(e); };

            // A close that carries a reason is reported like an error; a close with an empty
            // reason raises nothing.
            this.Socket.OnClose += (sender, e) => { LogSafe(e); };

            this.Listener.Start();

            Task.Run(() =>
            {
                // Blocks the background task until the first client connects, and only that one
                // client is accepted; the socket connects after it so OnMessage always has a
                // Client to write to.
                this.Client = this.Listener.AcceptTcpClient();
                this.Socket.Connect();
                if (this.Socket != null)
                {
                    StartCheckingMessages();
                }
            });
        }

        public async void StartCheckingMessages()
        {
            NetworkStream netStream = Client.GetStream();
            // Each read takes at most 256 bytes, so a 1000-byte burst leaves as at least four
            // frames, for example 256, 256, 256 and 232 bytes.
            Byte[] buffer = new Byte[256];

            while (true)
            {
                // A fresh stream for each read keeps each frame to that read's bytes only.
                MemoryStream memStream = new MemoryStream();

                try
                {
                    int bytesRead = await netStream.ReadAsync(buffer, 0, buffer.Length).ConfigureAwait(false);

                    // Zero bytes means the client closed its end, which ends the loop.
                    if (bytesRead <= 0)
                    {
                        break;
                    }

                    memStream.Write(buffer, 0, bytesRead);
                    SendMessageToSocket(memStream, bytesRead);
                }
                catch (Exception ex)
                {
                    LogManager.LogError(ex.Message);
                    break;
                }
            }
        }

        void LogSafe(object arg)
        {
            String message = null;

            if (arg is ErrorEventArgs errorEventArgs)
            {
                message = errorEventArgs.Message;
            }
            else if (arg is CloseEventArgs closeEventArgs)
            {
                message = closeEventArgs.Reason;
            }

            if (!string.IsNullOrEmpty(message))
            {
                // The handlers and the log call run inside ThreadManager.Invoke rather than
                // directly on the socket's event thread.
                ThreadManager.Invoke(() => { OnUnexpectedClose?.Invoke(this, new ProxyEventArgs(message)); LogManager.LogError(message); });
            }
        }

        private void SendMessageToSocket(MemoryStream memStream, int bytesRead)
        {
            // Sent as a binary frame without waiting; the completion callback ignores the result.
            Socket.SendAsync(memStream.ToArray(), b => { });
        }

        private void SendMessageToTcp(byte[] data)
        {
            NetworkStream netStream = Client.GetStream();

            if (netStream.CanWrite)
            {
                netStream.Write(data, 0, data.Length);
            }
        }

        private bool VerifyCertificateCallback(Object sender, X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors errors)
        {
            return Kernel.UIService.PromptForCertificate(certificate, this.Server);
        }
    }
}
