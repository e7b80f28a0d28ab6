// Stands in for the port knock client of the Daldevel.Protocols library (not available): sends the
// knock sequence itself, a TCP connection attempt or a UDP datagram per knock.
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Daldevel.Protocols
{
    public delegate void PortKnockLogEventHandler(object sender, LogType type, string message);

    /// <summary>
    /// Knocks on the ports of KnockSequence one after the other, Interval milliseconds apart, then
    /// raises Completed. Log reports each knock (VerboseLevel above 0 adds the details).
    /// </summary>
    public class PortKnockClient : IDisposable
    {
        private const int TcpKnockTimeout = 500;
        private readonly CancellationTokenSource cancellation = new CancellationTokenSource();

        public enum PortType
        {
            TCP,
            UDP
        }

        public class Knock
        {
            public Knock(PortType type, int port)
            {
                Type = type;
                Port = port;
            }

            public int Port { get; }

            public PortType Type { get; }
        }

        public event EventHandler Completed;

        public event PortKnockLogEventHandler Log;

        public string Host { get; set; }

        public NetworkFamilyHint InternetProtocol { get; set; }

        /// <summary>
        /// Milliseconds between two knocks.
        /// </summary>
        public int Interval { get; set; }

        public Knock[] KnockSequence { get; set; }

        public int VerboseLevel { get; set; }

        public void BeginKnock()
        {
            Task.Run(() => Run(cancellation.Token));
        }

        public void Dispose()
        {
            cancellation.Cancel();
        }

        private void Run(CancellationToken token)
        {
            try
            {
                IPAddress address = Resolve();
                WriteLog(LogType.Message, $"Knocking on {Host} ({address})");

                foreach (var knock in KnockSequence ?? new Knock[0])
                {
                    if (token.IsCancellationRequested)
                    {
                        return;
                    }

                    KnockOnce(address, knock);

                    if (Interval > 0 && token.WaitHandle.WaitOne(Interval))
                    {
                        return;
                    }
                }

                WriteLog(LogType.Message, "Knock sequence completed");
            }
            catch (Exception ex)
            {
                WriteLog(LogType.Error, ex.Message);
            }

            Completed?.Invoke(this, EventArgs.Empty);
        }

        private IPAddress Resolve()
        {
            if (IPAddress.TryParse(Host, out IPAddress parsed))
            {
                return parsed;
            }

            var addresses = Dns.GetHostAddresses(Host);
            AddressFamily? family = InternetProtocol == NetworkFamilyHint.WTS_PROTOCOL_HINT_INET ? AddressFamily.InterNetwork
                : InternetProtocol == NetworkFamilyHint.WTS_PROTOCOL_HINT_INET6 ? AddressFamily.InterNetworkV6
                : null;

            return addresses.FirstOrDefault(a => family == null || a.AddressFamily == family)
                ?? throw new SocketException((int)SocketError.HostNotFound);
        }

        private void KnockOnce(IPAddress address, Knock knock)
        {
            WriteLog(LogType.Message, $"{knock.Type} {knock.Port}");

            using (var socket = knock.Type == PortType.UDP
                ? new Socket(address.AddressFamily, SocketType.Dgram, ProtocolType.Udp)
                : new Socket(address.AddressFamily, SocketType.Stream, ProtocolType.Tcp))
            {
                var endPoint = new IPEndPoint(address, knock.Port);
                try
                {
                    if (knock.Type == PortType.UDP)
                    {
                        socket.SendTo(new byte[1], endPoint);
                    }
                    else
                    {
                        // The connection attempt is the knock; closed or filtered ports are expected.
                        socket.ConnectAsync(endPoint).Wait(TcpKnockTimeout);
                    }
                }
                catch (Exception ex) when (ex is SocketException || ex is AggregateException)
                {
                    if (VerboseLevel > 0)
                    {
                        WriteLog(LogType.Debug, ex.GetBaseException().Message);
                    }
                }
            }
        }

        private void WriteLog(LogType type, string message)
        {
            Log?.Invoke(this, type, message);
        }
    }
}
