// Stand-in for websocket-sharp (not served by NuGet): a WebSocket client (RFC 6455) over TCP and
// TLS with just the members VMRCWebSocketProxy calls: Connect, SendAsync, Close and the message,
// error and close events. Incoming pings are answered; fragmented messages are joined.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using WebSocketSharp.Net;

namespace WebSocketSharp
{
    public class MessageEventArgs : EventArgs
    {
        internal MessageEventArgs(byte opcode, byte[] rawData)
        {
            IsBinary = opcode == 2;
            RawData = rawData;
        }

        public bool IsBinary { get; }

        public byte[] RawData { get; }

        public string Data => Encoding.UTF8.GetString(RawData);
    }

    public class ErrorEventArgs : EventArgs
    {
        internal ErrorEventArgs(string message, Exception exception)
        {
            Message = message;
            Exception = exception;
        }

        public string Message { get; }

        public Exception Exception { get; }
    }

    public class CloseEventArgs : EventArgs
    {
        internal CloseEventArgs(ushort code, string reason)
        {
            Code = code;
            Reason = reason;
        }

        public ushort Code { get; }

        public string Reason { get; }
    }

    public class WebSocket : IDisposable
    {
        private readonly Uri uri;
        private readonly string[] protocols;
        private readonly object sendLock = new object();
        private TcpClient tcp;
        private Stream stream;
        private bool closed;

        public WebSocket(string url, params string[] protocols)
        {
            uri = new Uri(url);
            this.protocols = protocols;
            SslConfiguration = new ClientSslConfiguration(uri.DnsSafeHost);
        }

        public event EventHandler<MessageEventArgs> OnMessage;

        public event EventHandler<ErrorEventArgs> OnError;

        public event EventHandler<CloseEventArgs> OnClose;

        public event EventHandler OnOpen;

        public ClientSslConfiguration SslConfiguration { get; }

        public void Connect()
        {
            try
            {
                bool secure = uri.Scheme == "wss";
                tcp = new TcpClient(uri.DnsSafeHost, uri.Port > 0 ? uri.Port : secure ? 443 : 80);
                stream = tcp.GetStream();
                if (secure)
                {
                    var ssl = new SslStream(stream, false, SslConfiguration.ServerCertificateValidationCallback);
                    ssl.AuthenticateAsClient(SslConfiguration.TargetHost, null, SslConfiguration.EnabledSslProtocols, false);
                    stream = ssl;
                }
                Handshake();
            }
            catch (Exception ex)
            {
                OnError?.Invoke(this, new ErrorEventArgs(ex.Message, ex));
                Shut(1006, ex.Message);
                return;
            }
            OnOpen?.Invoke(this, EventArgs.Empty);
            new Thread(Receive) { IsBackground = true }.Start();
        }

        public void SendAsync(byte[] data, Action<bool> completed)
        {
            Task.Run(() =>
            {
                try
                {
                    Send(2, data);
                    completed?.Invoke(true);
                }
                catch (Exception ex)
                {
                    OnError?.Invoke(this, new ErrorEventArgs(ex.Message, ex));
                    completed?.Invoke(false);
                }
            });
        }

        public void Close()
        {
            if (!closed && stream != null)
            {
                try
                {
                    Send(8, new byte[] { 0x03, 0xE8 });
                }
                catch (IOException)
                {
                }
            }
            Shut(1000, string.Empty);
        }

        void IDisposable.Dispose()
        {
            Close();
        }

        private void Handshake()
        {
            var key = Convert.ToBase64String(Guid.NewGuid().ToByteArray());
            var request = new StringBuilder()
                .Append("GET ").Append(uri.PathAndQuery).Append(" HTTP/1.1\r\n")
                .Append("Host: ").Append(uri.Authority).Append("\r\n")
                .Append("Upgrade: websocket\r\nConnection: Upgrade\r\n")
                .Append("Sec-WebSocket-Key: ").Append(key).Append("\r\n")
                .Append("Sec-WebSocket-Version: 13\r\n");
            if (protocols != null && protocols.Length > 0)
            {
                request.Append("Sec-WebSocket-Protocol: ").Append(string.Join(", ", protocols)).Append("\r\n");
            }
            var bytes = Encoding.ASCII.GetBytes(request.Append("\r\n").ToString());
            stream.Write(bytes, 0, bytes.Length);

            var headers = new List<string>();
            var line = new StringBuilder();
            while (true)
            {
                int b = stream.ReadByte();
                if (b < 0)
                {
                    throw new IOException("The server closed the connection during the handshake.");
                }
                if (b == '\n')
                {
                    var text = line.ToString().TrimEnd('\r');
                    if (text.Length == 0)
                    {
                        break;
                    }
                    headers.Add(text);
                    line.Clear();
                }
                else
                {
                    line.Append((char)b);
                }
            }

            string accept;
            using (var sha1 = SHA1.Create())
            {
                accept = Convert.ToBase64String(sha1.ComputeHash(Encoding.ASCII.GetBytes(key + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11")));
            }
            if (headers.Count == 0 || !headers[0].Contains(" 101") ||
                !headers.Exists(h => h.StartsWith("Sec-WebSocket-Accept:", StringComparison.OrdinalIgnoreCase) && h.Substring(21).Trim() == accept))
            {
                throw new IOException("The server refused the WebSocket handshake: " + (headers.Count > 0 ? headers[0] : string.Empty));
            }
        }

        private void Send(byte opcode, byte[] data)
        {
            var frame = new MemoryStream();
            frame.WriteByte((byte)(0x80 | opcode));
            if (data.Length < 126)
            {
                frame.WriteByte((byte)(0x80 | data.Length));
            }
            else if (data.Length <= ushort.MaxValue)
            {
                frame.WriteByte(0x80 | 126);
                frame.WriteByte((byte)(data.Length >> 8));
                frame.WriteByte((byte)data.Length);
            }
            else
            {
                frame.WriteByte(0x80 | 127);
                for (int shift = 56; shift >= 0; shift -= 8)
                {
                    frame.WriteByte((byte)((long)data.Length >> shift));
                }
            }
            var mask = new byte[4];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(mask);
            }
            frame.Write(mask, 0, 4);
            for (int i = 0; i < data.Length; i++)
            {
                frame.WriteByte((byte)(data[i] ^ mask[i % 4]));
            }
            lock (sendLock)
            {
                stream.Write(frame.ToArray(), 0, (int)frame.Length);
                stream.Flush();
            }
        }

        private void Receive()
        {
            var message = new MemoryStream();
            byte messageOpcode = 0;
            try
            {
                while (!closed)
                {
                    var header = ReadExactly(2);
                    bool fin = (header[0] & 0x80) != 0;
                    byte opcode = (byte)(header[0] & 0x0F);
                    long length = header[1] & 0x7F;
                    if (length == 126)
                    {
                        var ext = ReadExactly(2);
                        length = (ext[0] << 8) | ext[1];
                    }
                    else if (length == 127)
                    {
                        var ext = ReadExactly(8);
                        length = 0;
                        foreach (var b in ext)
                        {
                            length = (length << 8) | b;
                        }
                    }
                    var mask = (header[1] & 0x80) != 0 ? ReadExactly(4) : null;
                    var payload = ReadExactly((int)length);
                    if (mask != null)
                    {
                        for (int i = 0; i < payload.Length; i++)
                        {
                            payload[i] ^= mask[i % 4];
                        }
                    }

                    switch (opcode)
                    {
                        case 8:
                            var code = payload.Length >= 2 ? (ushort)((payload[0] << 8) | payload[1]) : (ushort)1005;
                            var reason = payload.Length > 2 ? Encoding.UTF8.GetString(payload, 2, payload.Length - 2) : string.Empty;
                            if (!closed)
                            {
                                Send(8, payload.Length >= 2 ? new[] { payload[0], payload[1] } : new byte[0]);
                            }
                            Shut(code, reason);
                            return;
                        case 9:
                            Send(10, payload);
                            break;
                        case 10:
                            break;
                        default:
                            if (opcode != 0)
                            {
                                messageOpcode = opcode;
                            }
                            message.Write(payload, 0, payload.Length);
                            if (fin)
                            {
                                OnMessage?.Invoke(this, new MessageEventArgs(messageOpcode, message.ToArray()));
                                message.SetLength(0);
                            }
                            break;
                    }
                }
            }
            catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException || ex is InvalidOperationException)
            {
                if (!closed)
                {
                    OnError?.Invoke(this, new ErrorEventArgs(ex.Message, ex));
                    Shut(1006, ex.Message);
                }
            }
        }

        private byte[] ReadExactly(int count)
        {
            var buffer = new byte[count];
            int read = 0;
            while (read < count)
            {
                int n = stream.Read(buffer, read, count - read);
                if (n <= 0)
                {
                    throw new IOException("The connection was closed.");
                }
                read += n;
            }
            return buffer;
        }

        private void Shut(ushort code, string reason)
        {
            if (closed)
            {
                return;
            }
            closed = true;
            stream?.Dispose();
            tcp?.Close();
            OnClose?.Invoke(this, new CloseEventArgs(code, reason));
        }
    }
}

namespace WebSocketSharp.Net
{
    public class ClientSslConfiguration
    {
        public ClientSslConfiguration(string targetHost)
        {
            TargetHost = targetHost;
        }

        public string TargetHost { get; set; }

        public RemoteCertificateValidationCallback ServerCertificateValidationCallback { get; set; }

        public System.Security.Authentication.SslProtocols EnabledSslProtocols { get; set; } = System.Security.Authentication.SslProtocols.Tls12;
    }
}
